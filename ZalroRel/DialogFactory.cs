using Microsoft.Win32;

namespace ZalroRel {
    /// <summary>
    /// Helper class that enforces the right types of filters
    /// in the dialogs.
    /// </summary>
    public class DialogFactory {

        public const string FILTER_ALL_PAR = "All Parameter files (*.parx;*.par)|*.parx;*.par";
        public const string FILTER_PARX = @"Parameter files (*.parx)|*.parx";
        public const string FILTER_PAR = @"Legacy parameter files (*.par)|*.par";
        public const string FILTER_ALL = "All files (*.*)|*.*";

        /// <summary>
        /// Filter entries join with "|" as description|pattern pairs; the first pair is the default
        /// selection.
        /// </summary>
        public const string PARAMETER_FILTERS = FILTER_ALL_PAR + "|" +
                                                FILTER_PARX + "|" +
                                                FILTER_PAR + "|" +
                                                FILTER_ALL;

        // target extension ".hex"
        public const string FILTER_HEX = @"Firmware files (*.hex)|*.hex";
        // target extension ".ldr"
        public const string FILTER_LDR = @"Loader files (*.ldr)|*.ldr";

        /// <summary>
        /// Firmware dialogs offer the device-specific extension first and "All files" as a
        /// fallback.
        /// </summary>
        public const string HPV900_FIRMWARE_FILTERS = FILTER_HEX + "|" +
                                                      FILTER_ALL;

        public const string QUATTRO_FIRMWARE_FILTERS = FILTER_LDR + "|" +
                                                      FILTER_ALL;

        /// <summary>
        /// Defaults to multi-select, so callers must read FileNames rather than only FileName.
        /// </summary>
        public static OpenFileDialog createParOpenFileDialog() {
            return createParOpenFileDialog(true);
        }

        public static OpenFileDialog createParOpenFileDialog(bool multi) {
            return createParOpenFileDialog("Open Par File Dialog", multi);
        }

        public static OpenFileDialog createParOpenFileDialog(string title) {
            return createParOpenFileDialog(title, true);
        }

        /// <summary>
        /// Creates a open file dialog to filter the parameter files.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="multi">Determines whether to allow multi-select. </param>
        /// <returns></returns>
        public static OpenFileDialog createParOpenFileDialog(string title, bool multi) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = PARAMETER_FILTERS;
            dlg.Multiselect = multi;
            dlg.Title = title;

            return dlg;
        }

        /// <summary>
        /// Creates a open file dialog to filter the HPV900 firmware files.
        /// </summary>
        /// <param name="title"> Dialog box window title</param>
        /// <returns></returns>
        public static OpenFileDialog createHPV900FirmwareOpenFileDialog(string title) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = HPV900_FIRMWARE_FILTERS;
            dlg.Title = title;
            dlg.Multiselect = false;

            return dlg;
        }

        /// <summary>
        /// Creates a open file dialog to filter the Quattro firmware files.
        /// </summary>
        /// <param name="title"> Dialog box window title</param>
        /// <returns></returns>
        public static OpenFileDialog createQuattroFirmwareOpenFileDialog(string title) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = QUATTRO_FIRMWARE_FILTERS;
            dlg.Title = title;
            dlg.Multiselect = false;

            return dlg;
        }

        /// <summary>
        /// Creates a save file dialog and defaults it to FILTER_PARX
        /// </summary>
        /// <returns></returns>
        public static SaveFileDialog createParSaveFileDialog() {
            return createParSaveFileDialog("Save Par File Dialog");
        }

        /// <summary>
        /// Only the .parx format is offered; AddExtension appends ".parx" when the user types no
        /// extension, and existing files prompt before overwrite.
        /// </summary>
        public static SaveFileDialog createParSaveFileDialog(string title) {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = title;
            dlg.Filter = FILTER_PARX;
            dlg.AddExtension = true;
            dlg.DefaultExt = ".parx";
            dlg.OverwritePrompt = true;

            return dlg;
        }
    }
}
