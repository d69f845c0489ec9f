/*
 * Loads a saved drive file on a background thread: Open_DoWork deserializes Source into ParxFile,
 * then normalizes drive-specific fields that the rest of the code reads. A Quattro, Hpv900S1 or
 * Hpv600 drive gets its ControlMode parsed from its Version. An Hpv900S2 gets an empty Version
 * filled in and a named ReleaseVersion rewritten as a two-character code. A corrupt file is
 * reported in a message box and rethrown as InvalidOperationException; the caller reads the result
 * from ParxFile once the work ends.
 */
using ParLib.Drives;
using ParLib.Items;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;

#pragma warning disable 0168

namespace ParLib.Workers
{
    public class OpenWorker : BackgroundWorker
    {
        public ParxFile ParxFile { get; set; }
        public string Source { get; set; }

        /// <summary>
        /// Only wires DoWork and enables progress; nothing is read until Open_DoWork runs. It can
        /// also be called directly with null arguments, since it uses neither of them.
        /// </summary>
        public OpenWorker(string source)
        {
            Source = source;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = false;
            DoWork += Open_DoWork;
        }

        public void Open_DoWork(object sender, DoWorkEventArgs e)
        {
            // FileMode.Open needs an existing file, and the using block closes the stream even
            // when deserialization throws.
            using (FileStream file = new FileStream(Source, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // deserialize the object model
                    ParxFile = ParxFile.Deserialize(file);
    
                    // if it is a legacy quattro drive, parse control mode
                    Quattro q = ParxFile.Drive as Quattro;
                    if (q != null)
                    {
                        // Only the first two characters of Version feed the parse, so Version must
                        // be at least two characters long.
                        string version = ParxFile.Drive.Version.Substring(0, 2);
                        q.ControlMode = Items.ParItemFactory.ParseQuattroControlMode(version);
                    }
                    else
                    {
                        var drive = ParxFile.Drive as Hpv900S2;
                        if (drive != null)
                        {
                            // check if there was a version associated with the drive
                            if (drive.Version == "")
                            {
                                // An empty Version is rebuilt from Name with every A4810 replaced
                                // by 0. This must happen before the release switch, because its
                                // Standard case reads Version.
                                drive.Version = drive.Name.Replace("A4810", "0");
                            }
    
                            // convert the release version to standard legacy format
                            if (drive.ReleaseVersion.Length > 2)
                            {
                                // A ReleaseVersion longer than two characters is a name, mapped
                                // here to a two-digit code. Standard reuses the first two
                                // characters of Version, and any other name is left unchanged.
                                // Values of two characters or fewer are kept as they are.
                                switch (drive.ReleaseVersion)
                                {
                                    case "Standard":
                                        drive.ReleaseVersion = drive.Version.Substring(0, 2);
                                        break;
                                    case "Polish":
                                        drive.ReleaseVersion = "02";
                                        break;
                                    case "AxialFlux":
                                        drive.ReleaseVersion = "03";
                                        break;
                                    case "Alphanumeric":
                                        drive.ReleaseVersion = "04";
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // The type tests run in the order Quattro, Hpv900S2, Hpv900S1, Hpv600,
                            // and only the first match is processed; any other drive type is left
                            // unchanged. Unlike Quattro, these two parse the whole Version string.
                            if (ParxFile.Drive is Hpv900S1)
                            {
                                ((Hpv900S1)ParxFile.Drive).ControlMode
                                    = ParItemFactory.ParseHpv900S1ControlMode(ParxFile.Drive.Version);
                            }
                            else
                            {
                                if (ParxFile.Drive is Hpv600)
                                {
                                    ((Hpv600)ParxFile.Drive).ControlMode
                                        = ParItemFactory.ParseHpv600ControlMode(ParxFile.Drive.Version);
                                }
                            }
                        }
                    }
                }
                catch (SerializationException ex)
                {
                    MessageBox.Show("The file "+Source+" is corrupt", "Invalid file",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
   

                    // Other exceptions, such as a missing file, pass through unwrapped. Run as a
                    // BackgroundWorker, the thrown exception reaches RunWorkerCompleted as its
                    // Error.
                    throw new InvalidOperationException(string.Format("{0} is corrupt.", Source), ex);
                }
            }
        }
    }
}
