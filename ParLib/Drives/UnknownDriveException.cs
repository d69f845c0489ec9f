/*
 * Exception for a drive that cannot be identified. DriveGuesser catches it, ends its search and
 * reports the result it held so far.
 */
using System;

namespace ParLib.Drives
{
    public class UnknownDriveException : Exception
    {
        public UnknownDriveException()
        {

        }

        public UnknownDriveException(string message)
            : base(message)
        {

        }

        public UnknownDriveException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
