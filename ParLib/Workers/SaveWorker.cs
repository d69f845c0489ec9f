/*
 * Writes a drive and its parameter items to disk. The constructor captures the drive, the items,
 * the destination and optional metadata strings. WriteXML packs them into a ParxFile and
 * serializes it, either on the calling thread through RunWorkerSync or in the background through
 * DoWork. WriteJSON separately writes the items to a side file, grouped by item type.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ParLib.Drives;
using ParLib.Items;
using System.Web.Script.Serialization;

namespace ParLib.Workers
{
    public class SaveWorker : BackgroundWorker
    {
        public Drive Drive { get; protected set; }
        public List<ParItem> Items { get; protected set; }
        public string Destination { get; set; }
        public string ZalroRelVersion { get; private set; }
        public string OriginalZalroRelVersion { get; private set; }
        public string DateCreated { get; private set; }
        public string DatabaseHash { get; private set; }
        public string DatabaseVersion { get; private set; }

        /// <summary>
        /// The metadata arguments default to null and are handed to the ParxFile as given.
        /// </summary>
        public SaveWorker(Drive drive, List<ParItem> items, string destination, string zalroRelVersion,
            string originalZalroRelVersion = null, string dateCreated = null,
            string databaseHash = null, string databaseVersion = null)
        {
            this.Items = items;
            this.Drive = drive;
            this.Destination = destination;
            ZalroRelVersion = zalroRelVersion;
            OriginalZalroRelVersion = originalZalroRelVersion;
            DateCreated = dateCreated;
            DatabaseHash = databaseHash;
            DatabaseVersion = databaseVersion;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = false;
            DoWork += Save_DoWork;
        }

        /// <summary>
        /// Runs the same write on the caller's thread, without raising DoWork, progress or
        /// completion events, so any exception reaches the caller directly.
        /// </summary>
        public void RunWorkerSync()
        {
            WriteXML(Drive, Items, Destination);
        }

        public void Save_DoWork(object sender, DoWorkEventArgs e)
        {
            WriteXML(Drive, Items, Destination);
        }

        /// <summary>
        /// The drive, items and destination come from the arguments, but the release versions,
        /// creation date and database fields come from the properties set in the constructor.
        /// FileMode.Create replaces any existing file at destination.
        /// </summary>
        public void WriteXML(Drive drive, List<ParItem> items, string destination)
        {
            using (FileStream fs = new FileStream(destination, FileMode.Create, FileAccess.Write))
            {
                ParxFile.Serialize(
                    new ParxFile(drive, items, ZalroRelVersion, OriginalZalroRelVersion, DateCreated, DatabaseHash, DatabaseVersion),
                    fs);
                fs.Close();
            }
        }

        /// <summary>
        /// Items are sorted into five lists by runtime type, tested in the order numeric, list,
        /// logic, logic conf, logic func. An item goes only into the first list whose type it
        /// matches, and an item of none of these types is left out of the output.
        /// </summary>
        public void WriteJSON(ICollection<ParItem> items, string destination)
        {
            List<NumericParItem> nitems = new List<NumericParItem>();
            List<ListParItem> litems = new List<ListParItem>();
            List<LogicParItem> bitems = new List<LogicParItem>();
            List<LogicConfParItem> cbitems = new List<LogicConfParItem>();
            List<LogicFuncParItem> fbitems = new List<LogicFuncParItem>();

            foreach (var item in items)
            {
                if (item is NumericParItem)
                {
                    nitems.Add((NumericParItem)item);
                }
                else
                {
                    if (item is ListParItem)
                    {
                        litems.Add((ListParItem)item);
                    }
                    else
                    {
                        if (item is LogicParItem)
                        {
                            bitems.Add((LogicParItem)item);
                        }
                        else
                        {
                            if (item is LogicConfParItem)
                            {
                                cbitems.Add((LogicConfParItem)item);
                            }
                            else
                            {
                                if (item is LogicFuncParItem)
                                {
                                    fbitems.Add((LogicFuncParItem)item);
                                }
                            }
                        }
                    }
                }
            }

            // The file name is destination with .json appended, so out.parx becomes out.parx.json.
            // The object is assembled by hand, with each key's value being the serializer's array
            // for its list; an empty list gives [], as in {"numeric":[...],"list":[],...}.
            using ( StreamWriter fs = new StreamWriter(new FileStream(destination + ".json", FileMode.Create, FileAccess.Write)))
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                fs.Write("{");
                fs.Write("\"numeric\":");
                fs.Write(jsonSerializer.Serialize(nitems));
                fs.Write(",\"list\":");
                fs.Write(jsonSerializer.Serialize(litems));
                fs.Write(",\"logic\":");
                fs.Write(jsonSerializer.Serialize(bitems));
                fs.Write(",\"logicConf\":");
                fs.Write(jsonSerializer.Serialize(cbitems));
                fs.Write(",\"logicFunc\":");
                fs.Write(jsonSerializer.Serialize(fbitems));
                fs.Write("}");
                fs.Close();

            }
        }
    }
}
