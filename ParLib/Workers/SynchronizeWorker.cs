/*
 * Copies parameter values from one ParxFile, the synchronizer, into each of several others,
 * matching items by name, on a background thread. A list item whose positions differ between
 * source and target is left alone, and its name is collected in SkippedSwitches, which each run
 * clears first. Progress is reported as a percentage after every item, and again after each target
 * file with that file as user state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ParLib.Compare.Results;
using ParLib.Items;

#pragma warning disable 0168

namespace ParLib.Workers
{
    public class SynchronizeWorker : BackgroundWorker
    {
        public ParxFile Synchronizer { get; set; }
        public List<ParxFile> Synchronizees { get; set; }

        public List<string> SkippedSwitches { get; private set; } = new List<string>();

        /// <summary>
        /// Sets nothing up: DoWork has no handler and WorkerReportsProgress stays false, though
        /// ReportProgress needs it true. The caller must configure both, as well as the two file
        /// properties.
        /// </summary>
        public SynchronizeWorker()
        {
        }

        public SynchronizeWorker(ParxFile synchronizer, params ParxFile[] list)
        {
            Synchronizer = synchronizer;
            Synchronizees = new List<ParxFile>(list);
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            DoWork += SynchronizeWorker_DoWork;
        }

        public void SynchronizeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int progress = 0;
            int totalItems = 0;
            SkippedSwitches.Clear();

            if (Synchronizer == null)
            {
                throw new System.InvalidOperationException("Synchronizer is not set");
            }

            if (Synchronizer.Items == null)
            {
                throw new System.InvalidOperationException("Synchronizer is empty");
            }

            if (Synchronizees == null)
            {
                throw new System.InvalidOperationException("Synchronizees are not set");
            }

            // The percentage base is files times items; for example, 2 files of 50 items give 100,
            // so each copied or skipped item adds one percent.
            totalItems = Synchronizees.Count * Synchronizer.Items.Count;

            foreach (ParxFile parFile in Synchronizees)
            {
                foreach (var item in Synchronizer.Items)
                {
                    var itemTo = ParUtilities.Find(item.Name, parFile);
                    
                    // We skip the upload of toggles that are out of position
                    if (itemTo is ListParItem toggle)
                    {
                        // A list target takes a value only from a list source whose positions
                        // match. A non-list source never overwrites a list target and is not
                        // recorded in SkippedSwitches. Names can repeat in SkippedSwitches, once
                        // for each target file that skipped them.
                        if (item is ListParItem toggleFrom)
                        {
                            var listResult = new ListResult(toggleFrom, toggle, false);
                            if (listResult.ArePositionsDifferent)
                            {
                                itemTo = null;
                                SkippedSwitches.Add(item.Name);
                            }

                        }
                        else
                        {
                            itemTo = null;
                        }
                    }
                    // A null result from Find, or a skipped toggle, leaves the target unchanged.
                    if (itemTo != null)
                    {
                        itemTo.Value = item.Value;
                    }
                    progress++;
                    ReportProgress((int)((double)progress / totalItems * 100));
                }
                ReportProgress((int)((double)progress / totalItems * 100), parFile);
            }
        }
        
    }
}
