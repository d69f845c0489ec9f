using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Threading;

namespace ZalroRel {

    public class SerialPortDetectedEventArgs : EventArgs {
        public string Port { get; set; }
        public string Description { get; set; }

        public SerialPortDetectedEventArgs() {
        }

        public SerialPortDetectedEventArgs(string port, string description) {
             this.Port = port;
             this.Description = description;
         }
    }

    /// <summary>
    /// Runs a WMI query for Ports-class devices on a worker thread and reports each distinct COM
    /// name once through Detected, then Completed.
    /// </summary>
    public class SerialPortDetector : BackgroundWorker {

        public event SerialPortDetectedHandler Detected;

        public event RunWorkerCompletedEventHandler Completed;

        /// <summary>
        /// Returns the list of detected serial ports
        /// </summary>
        public HashSet<DetectedPort> Ports { get; protected set; }
        public HashSet<String> uniquePorts;
        private volatile bool isRunning;

        public SerialPortDetector() {
            // Create a set of the detected ports
            Ports = new HashSet<DetectedPort>();
            uniquePorts = new HashSet<String>();
            // This worker supports cancellation and does not report progress
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = false;
            // Tell the worker what to do
            DoWork += new DoWorkEventHandler(SerialPortDetector_DoWork);
        }

        private void SerialPortDetector_DoWork(Object sender, DoWorkEventArgs e) {

            // pause a bit by default
            Thread.Sleep(4);

            // create the serial port query
            string scope = @"root\CIMV2";
            // The GUID selects the Ports (COM and LPT) device setup class, so LPT entries arrive
            // too and are dropped by the caption check.
            string query = "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\"";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(scope), new SelectQuery(query));

            // hook up the observer and wait for it to complete or
            // a cancellation request
            ManagementOperationObserver observer = new ManagementOperationObserver();
            observer.Completed += new CompletedEventHandler(Results_Completed);
            observer.ObjectReady += new ObjectReadyEventHandler(Results_ObjectReady);

            // Clears results from any earlier run so a restarted worker never reports stale ports.
            Reset();
            isRunning = true;
            // The asynchronous Get returns at once; the loop below keeps DoWork alive until
            // Results_Completed clears isRunning or cancellation is requested.
            searcher.Get(observer);
            while (isRunning) {
                // Is a cancellation requested?
                if (CancellationPending) {
                    // Indicate cancellation, stop the query and its observer, cleanup and return
                    observer.Completed -= new CompletedEventHandler(Results_Completed);
                    observer.ObjectReady -= new ObjectReadyEventHandler(Results_ObjectReady);
                    observer.Cancel();
                    e.Cancel = true;
                    isRunning = false;
                    return;
                }
                // Polls at 100 ms, so a cancellation takes effect within about that long.
                Thread.Sleep(100);
            }
        }

        private void Reset() {
            isRunning = false;
            Ports.Clear();
            uniquePorts.Clear();
        }

        private void Results_ObjectReady(Object sender, ObjectReadyEventArgs e) {

            DetectedPort port = new DetectedPort();

            // Read the "caption" result
            string caption = (string)e.NewObject["Caption"];

            // Captions without "(COM", such as printer ports, are ignored.
            if (caption.Contains("(COM")) {

                // keep only the COM port name
                string niceName = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                port.Port = niceName;

            } else {
                return;
            }

            // Read the "description" result
            port.Description = (string)e.NewObject["Description"];

            // Add to the list of detected ports
            if (uniquePorts.Add(port.Port)) {
                Ports.Add(port);

                // Trigger an event to report this port
                if (Detected != null)
                    Detected(this, new SerialPortDetectedEventArgs(port.Port, port.Description));
            }
        }

        /// <summary>
        /// Completed is raised with null event args, so handlers must not read them.
        /// </summary>
        private void Results_Completed(Object sender, CompletedEventArgs e) {
            isRunning = false;
            if (Completed != null)
                Completed(this, null);
        }

        /// <summary>
        /// a helpful class that gathers pertinant
        /// information for a detected port 
        /// </summary>
        public class DetectedPort {
            public string Port { get; set; }
            public string Description { get; set; }
        }
    }
}
