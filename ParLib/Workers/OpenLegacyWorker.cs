/*
 * Parses a legacy binary .par file into a ParxFile. A 12-byte header, 4 bytes of drive type and 8
 * of version, gives the Drive. A sequence of records follows, each starting with a 4-byte header
 * whose fourth byte names the item type and fixes how many body bytes follow. Each record is
 * assembled in one shared buffer and handed to ParItemFactory.Build, and consecutive list records
 * with the same name are merged into one item. An unknown type byte switches to reading the rest
 * of the file as comment text, and the running byte count also decides when parsing stops.
 */
using ParLib.Drives;
using ParLib.Items;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace ParLib.Workers
{
    public class OpenLegacyWorker : BackgroundWorker
    {
        /// <summary>
        /// Mutable counters handed to ReportProgress; the same instance is passed on every report.
        /// </summary>
        public class OpenProgress
        {
            public long ParameterCount { get; set; }
            public long ByteCount { get; set; }
        }
        private OpenProgress _progress;

        private string _Source;
        public ParxFile ParxFile { get; protected set; }
        public string Source
        {
            get
            {
                return _Source;
            }
            set
            {
                _Source = value;
            }
        }
        /// <summary>
        /// Comment text found after the records, minus its first ten characters; it stays null when
        /// that text has ten characters or fewer.
        /// </summary>
        public string Comment { get; protected set; }
        
        public OpenLegacyWorker(string source)
        {
            Source = source;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = false;
            DoWork += Open_DoWork;
        }

        /// <summary>
        /// Can also be called directly, as the upload worker does, in which case it runs
        /// synchronously and ParxFile is ready on return. Any truncated header or body throws
        /// InvalidDataException.
        /// </summary>
        public void Open_DoWork(object sender, DoWorkEventArgs e)
        {
            _progress = new OpenProgress();

            FileInfo fileInfo = new FileInfo(Source);
            using (FileStream fileStream = new FileStream(Source, FileMode.Open, FileAccess.Read))
            {
                // A single record, header and body including all list positions, must fit in these
                // 2048 bytes.
                byte[] buffer = new byte[2048];
                int len;

                ParxFile = new ParxFile();
                ParxFile.Items = new List<ParItem>();
                ParItem item = null;
                StringBuilder sb = new StringBuilder();

                len = fileStream.Read(buffer, 0, 4);
                _progress.ByteCount += len;
                if (len < 4)
                    throw new InvalidDataException("No drive type");

                // The version lands right after the drive type at offset 4, so ParseDrive sees all
                // 12 header bytes from offset 0.
                len = fileStream.Read(buffer, 4, 8);
                _progress.ByteCount += len;
                if (len < 8)
                    throw new InvalidDataException("No version");

                ParxFile.Drive = ParItemFactory.ParseDrive(buffer, 0);
                // The loop stops once fewer than 2 bytes remain unread by the byte count, e.g.
                // after 98 bytes of a 100-byte file; the comment branch reads to the end, so it
                // ends the loop.
                do
                {
                    // Each record header overwrites buffer[0..3], and the body is read right after
                    // it at offset len (4), so Build can parse the whole record from offset 0.
                    len = fileStream.Read(buffer, 0, 4);
                    _progress.ByteCount += len;
                    if (len < 4)
                        throw new InvalidDataException("No menu info");

                    switch (buffer[3])
                    {
                        case NumericParItem.TYPEID:  //numeric item
                            len = fileStream.Read(buffer, len, NumericParItem.LENGTH);
                            _progress.ByteCount += len;
                            if (len < NumericParItem.LENGTH)
                                throw new InvalidDataException("Corrupt numeric item");
                            break;

                        case ListParItem.TYPEID:
                            //list item
                            int listSize = 0;
                            int base_ = len;
                            len = fileStream.Read(buffer, len, ListParItem.LENGTH);
                            _progress.ByteCount += len;
                            base_ += len;

                            if (len < ListParItem.LENGTH)
                                throw new InvalidDataException("Corrupt list item");
                            
                            // HPV900 S2 files split a list across records of at most 4 positions:
                            // byte 9 holds the total count and byte 8 which part this is. Part 0
                            // reads the total capped at 4, where a total of 0 also reads 4; part 1
                            // reads 4; part 2 reads the remainder. A 10-entry list reads 4, 4 and
                            // 10 % 4 = 2, and the merge below joins the parts into one item.
                            if (ParxFile.Drive is Hpv900S2)
                            {
                                listSize = buffer[9];
                                int listPart = buffer[8];
                                switch(listPart)
                                {
                                    case 0:
                                        if (listSize > 4)
                                        {
                                            listSize = 4;
                                        }
                                        else
                                        {
                                            listSize = listSize % 4 == 0 ? 4 : listSize % 4;
                                        }
                                        break;
                                    case 1:
                                        listSize = 4;
                                        break;
                                    case 2:
                                        listSize = listSize % 4 == 0 ? 4 : listSize % 4;
                                        break;
                                    default:
                                        throw new InvalidDataException("Unknown list part value");
                                }
                                len = fileStream.Read(buffer, base_, listSize * ListParItem.Position.LENGTH);
                            }
                            //Mag Explore List Part: last 2 bytes is real USHORT-bigendian-lised list-part. USHORT 26 is 00 1A,
                            //  to convert to real value simply take last two bytes and swap them so that the first byte is [1], and the second
                            //  byte is [0].
                            else
                            {
                                byte[] ary = new byte[2];
                                System.Array.Copy(buffer, 8, ary, 0, 2);
                                System.Array.Reverse(ary);
                                listSize = System.BitConverter.ToInt16(ary, 0);
                                // A negative count, or one whose positions wouldn't fit in the
                                // buffer after base_, is rejected before anything is read.
                                if (listSize < 0 || listSize * ListParItem.Position.LENGTH > buffer.Length - base_)
                                {
                                    throw new InvalidDataException("Corrupt list positions");
                                }
                                //so list-part is 0x1A, or 26, read in it's enormity
                                len = fileStream.Read(buffer, base_, listSize * ListParItem.Position.LENGTH);
                            }
                            _progress.ByteCount += len;
                            if (len < listSize * ListParItem.Position.LENGTH)
                            {
                                throw new InvalidDataException("Corrupt list positions");
                            }

                            break;

                        case LogicParItem.TYPEID: // Logic (pass/fail) item

                            len = fileStream.Read(buffer, len, LogicParItem.LENGTH);
                            _progress.ByteCount += len;
                            if (len < LogicParItem.LENGTH)
                            {
                                throw new InvalidDataException("Corrupt logic item");
                            }
                            break;

                        case LogicConfParItem.TYPEID:

                            len = fileStream.Read(buffer, len, LogicConfParItem.LENGTH);
                            _progress.ByteCount += len;
                            if (len < LogicConfParItem.LENGTH)
                            {
                                throw new InvalidDataException("Corrupt logic conf item");
                            }
                            break;

                        case LogicFuncParItem.TYPEID:

                            len = fileStream.Read(buffer, len, LogicFuncParItem.LENGTH);
                            _progress.ByteCount += len;
                            if (len < LogicFuncParItem.LENGTH)
                            {
                                throw new InvalidDataException("Corrupt logic func item");
                            }
                            break;

                        default: // Comment Displayed on Hardware.

                            // Any other type byte means the rest of the stream is comment text,
                            // read to its end however long. The buffer is refilled from offset 0,
                            // so the parsed header is overwritten, and Build is expected to return
                            // null for it.
                            while ((len = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                _progress.ByteCount += len;
                                sb.Append(Encoding.UTF8.GetString(buffer, 0, len));
                            }
                            break;
                    }

    
                    // Build runs for every record, including the comment branch, on whatever bytes
                    // are in the buffer; a null result adds nothing and isn't counted.
                    ParItem nextitem = ParItemFactory.Build(ParxFile.Drive, buffer, 0);
                    if (nextitem != null)
                    {
                        // A record sharing its name with the previous item is a continuation: list
                        // positions are appended to that item, and a non-list duplicate is
                        // dropped. The count and the progress report below still run for it.
                        if (item != null && nextitem.Name.Equals(item.Name))
                        {
                            if (nextitem is ListParItem && item is ListParItem)
                            {
                                ListParItem list = nextitem as ListParItem;
                                (item as ListParItem).Positions.AddRange(list.Positions);
                            }
                        }
                        else
                        {
                            ParxFile.Items.Add(nextitem);
                            item = nextitem;
                        }

                        _progress.ParameterCount += 1;
                        ReportProgress(0, _progress);
                    }
               
                } while (_progress.ByteCount < (fileStream.Length - 2));


                //Allows for chars over 0x7f ("o overstroke) to show - mainly ones in menu/par names
                if (sb.Length > 10)
                {
                    Comment = sb.ToString(10, sb.Length - 10);
                }
            }
        }
	}
}
