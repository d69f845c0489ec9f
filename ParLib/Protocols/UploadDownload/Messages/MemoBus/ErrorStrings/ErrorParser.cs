using System;
using ParLib.Workers;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus.ErrorStrings {
    /// <summary>
    /// Turns a MemoBus exception code (byte 2 of a reply whose function byte is 0xE7) into how an
    /// upload goes on, and the text that is logged or shown for it.
    /// </summary>
    public static class ErrorParser {
        public enum Severity { IGNORE, FALSE_POSITIVE, PAUSE, INFORM, HALT }

        public static Tuple<int, Severity, ErrorString> parseError(byte[] reply, string name) {
            int code = reply[2];
            return Tuple.Create(code, getSeverity(code), new ErrorString(getMessage(code), name));
        }

        /// <summary>
        /// For a numeric value out of range the register's limits are read through the worker, so
        /// that the logged error shows them.
        /// </summary>
        public static Tuple<int, Severity, ErrorString> parseError(int errorCode, int register, int value, string registerName, bool isList, MemoBusDownloadWorker worker) {
            string min = null, max = null;
            if (errorCode == 0x21 && !isList) {
                min = readLimit(new ReadMinParam(register, true), worker);
                max = readLimit(new ReadMaxParam(register, true), worker);
            }
            var error = new ErrorString(getMessage(errorCode), registerName, register.ToString(), min, value.ToString(), max);
            return Tuple.Create(errorCode, getSeverity(errorCode), error);
        }

        private static string readLimit(MemoBusUploadDownloadMessage message, MemoBusDownloadWorker worker) {
            string limit = null;
            try {
                worker.TransmitReceiveSingle(message, data => limit = ((short)((data[6] << 8) | data[7])).ToString(), data => { });
            }
            catch (TimeoutException) {
            }
            return limit;
        }

        private static Severity getSeverity(int code) {
            switch (code) {
                case 0x02: return Severity.INFORM;      // register not on this drive
                case 0x21: return Severity.INFORM;      // value out of range
                case 0x24: return Severity.PAUSE;       // drive busy
                default: return Severity.HALT;
            }
        }

        private static string getMessage(int code) {
            switch (code) {
                case 0x02: return "register does not exist on the drive.";
                case 0x21: return "value is out of range.";
                case 0x22: return "cannot be written while the drive is running.";
                case 0x23: return "cannot be written during undervoltage.";
                case 0x24: return "cannot be written while the drive is busy.";
                default: return $"was refused by the drive with error {code:X}.";
            }
        }
    }
}
