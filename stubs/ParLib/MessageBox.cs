// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework), which net10.0 on Linux lacks.
// Only the members ParLib calls. Show writes the caption and text to standard error and returns
// Answer, which only a test sets; by default no button is pressed (None).
using System;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, YesNo = 4 }

    public enum MessageBoxImage { None = 0, Hand = 16, Error = 16, Warning = 48, Exclamation = 48, Asterisk = 64 }

    public enum MessageBoxResult { None = 0, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.None;

        public static MessageBoxResult Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            Console.Error.WriteLine($"[{caption}] {messageBoxText}");
            return Answer;
        }
    }
}
