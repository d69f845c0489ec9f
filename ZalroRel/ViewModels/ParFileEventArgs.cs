/*
 * Carries a parameter file, its path, a cancel flag and an error through file events.
 */
using System;
using System.IO;
using System.Windows.Threading;
using ParLib;

namespace ZalroRel.ViewModels
{
    public class ParFileEventArgs
    {
        public ParFile ParFile { get; set; }

        public string Path { get; set; }

        public bool Cancel { get; set; }

        public Exception Error { get; set; }

        public ParFileEventArgs() { }

        public ParFileEventArgs(string path)
        {
            Path = path;
        }

        public ParFileEventArgs(ParFile parfile, Exception error)
            : this(parfile)
        {
            Error = error;
        }

        /// <summary>
        /// Copies the path only when the file is present. The error overload chains through here
        /// first.
        /// </summary>
        public ParFileEventArgs(ParFile parfile)
        {
            ParFile = parfile;
            if (parfile != null)
            {
                Path = parfile.Path;
            }
        }
    }
}
