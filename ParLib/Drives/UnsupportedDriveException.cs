/*
 * Exception for a drive that is not supported, offering the standard empty, message, and
 * message-plus-inner constructors.
 */
using System;

namespace ParLib.Drives
{
    public class UnsupportedDriveException : Exception
    {
        public UnsupportedDriveException()
        {

        }

        public UnsupportedDriveException(string message)
            : base(message)
        {

        }

        public UnsupportedDriveException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
