/*
 * Holds a drive and its parameter items together with version, creation-time and database
 * metadata, and moves them in and out of streams. Serialize and Deserialize use a
 * DataContractSerializer given the same list of concrete drive and item types, while SaveJson
 * writes a separate JSON form holding the metadata and the item list. Most metadata properties
 * keep the first non-null value assigned, so values given to the constructor or read from a file
 * are not replaced later. The ParLib version and last-modified values are computed each time they
 * are read rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ParLib.Drives;
using ParLib.Items;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace ParLib
{
    /// <summary>
    /// KnownType covers the base Drive and the item list; concrete subclasses come from the type
    /// arrays passed in Serialize and Deserialize.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Drive))]
    [KnownType(typeof(List<ParItem>))]
    public class ParxFile
    {
        public ParxFile(Drive drive, List<ParItem> items, string zalroRelVersion = "", string originalZalroRelVersion = null, string dateCreated = null, string DatabaseHash = null, string DatabaseVersion = null)
        {
            // Missing original version and creation date fall back to the current version and the
            // current time.
            this.Drive = drive; this.Items = items;
            this._ZalroRelVersion = zalroRelVersion;
            // The backing field starts null, so this assignment always takes; passing only "2.1"
            // sets both the current and original version to "2.1".
            this._OriginalZalroRelVersion = originalZalroRelVersion ?? zalroRelVersion;
            // "g" prints the era, so stamps look like "2020/01/31 A.D. 13:05:09.5 +01:00".
            this._Created = dateCreated ?? DateTime.Now.ToString("yyyy/MM/dd g HH:mm:ss.FFF K");
            // A null argument leaves the set-once field empty, so one later assignment can still
            // fill it.
            this._DatabaseHash = DatabaseHash;
            this._DatabaseVersion = DatabaseVersion;
        }

        /// <summary>
        /// Leaves Drive and Items null and every set-once field unset, so the first non-null
        /// assignment to each one sticks.
        /// </summary>
        public ParxFile() { }

        [DataMember]
        public string _ParLibVersion
        {
            // Always reports this assembly's version; the empty setter discards the value read
            // from a file.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
            set { }
        }

        [DataMember]
        public string _ZalroRelVersion
        {
            get;
            set;
        }

        string originalZalroRelVersion = null;
        [DataMember]
        public string _OriginalZalroRelVersion
        {
            get { return originalZalroRelVersion; }
            set
            {
                // Set-once: the first non-null value sticks, so a value loaded from a file is
                // never overwritten.
                if (originalZalroRelVersion == null)
                    originalZalroRelVersion = value;
            }
        }

        [DataMember]
        public string _LastModified
        {
            // Always the current time when read; a stored value is discarded on load.
            get { return DateTime.Now.ToString("yyyy/MM/dd g HH:mm:ss.FFF K"); }
            set { }
        }

        string originalTimeDateStamp = null;
        [DataMember]
        public string _Created
        {
            get { return originalTimeDateStamp; }
            set
            {
                if (originalTimeDateStamp == null)
                    originalTimeDateStamp = value;
            }
        }

        /// <summary>
        /// Same set-once rule as the version and creation stamp: a hash passed to the constructor
        /// cannot be replaced afterwards.
        /// </summary>
        string databaseHash = null;
        [DataMember]
        public string _DatabaseHash
        {
            get { return databaseHash; }
            set
            {
                if (databaseHash == null)
                    databaseHash = value;
            }
        }

        string databaseVersion = null;
        [DataMember]
        public string _DatabaseVersion
        {
            get { return databaseVersion; }
            set
            {
                if (databaseVersion == null)
                    databaseVersion = value;
            }
        }

        /// <summary>
        /// Find and FindUnitSelect branch on this drive's concrete type, so it must be one of the
        /// serializable drive types.
        /// </summary>
        [DataMember]
        public Drive Drive
        { get; set; }

        [DataMember]
        public List<ParItem> Items
        { get; set; }
        
        /// <summary>
        /// Disposing the StreamWriter also disposes the caller's FileStream, so the stream cannot
        /// be written again after this call. Drive and the database hash and version are not part
        /// of this JSON.
        /// </summary>
        public void SaveJson(FileStream file)
        {
            using (var sw = new StreamWriter(file))
            using (JsonWriter jw = new JsonTextWriter(sw))
            {
                jw.WriteStartObject();
                jw.WritePropertyName("Created");
                jw.WriteValue(this._Created);

                jw.WritePropertyName("LastModified");
                // The getter builds the stamp on each read, so this is the time of this write.
                jw.WriteValue(this._LastModified);

                jw.WritePropertyName("OriginalZalroRelVersion");
                jw.WriteValue(this._OriginalZalroRelVersion);

                jw.WritePropertyName("ZalroRelVersion");
                jw.WriteValue(this._ZalroRelVersion);

                jw.WritePropertyName("ParLibVersion");
                // This is the version of the assembly doing the write, not a value kept in the
                // object.
                jw.WriteValue(this._ParLibVersion);

                // Items are serialized separately and written raw, so the comma must be written by
                // hand; the writer does not add it.
                jw.WriteRaw(",\"Parameters\":"+JsonConvert.SerializeObject(this.Items)); // parameter array

                jw.WriteEndObject();
            }
        }

        public static void Serialize(ParxFile obj, Stream stream)
        {
            // Every concrete drive and item type must be listed here and in Deserialize, or the
            // serializer fails on it.
            Type[] types = {typeof(ParxFile), typeof(string),
                            typeof(Drive), typeof(Hpv600), typeof(Hpv900S1), typeof(Hpv900S2), typeof(Quattro), typeof(M1000), typeof(HPV1000),
                            typeof(List<ParItem>), typeof(NumericParItem), typeof(M1000NumericParItem), typeof(M1000ListParItem),
                            typeof(ListParItem), typeof(ListParItem.Position), typeof(LogicParItem), typeof(LogicConfParItem),
                            typeof(LogicFuncParItem) };

            // The serializer needs the known-type list to accept subclasses stored under the base
            // Drive and ParItem types.
            var seri = new System.Runtime.Serialization.DataContractSerializer(typeof(ParxFile), types);
            seri.WriteObject(stream, obj);
        }

        /// <summary>
        /// The type list must match Serialize's exactly, or files holding a missing subclass fail
        /// to read.
        /// </summary>
        public static ParxFile Deserialize(FileStream stream)
        {
            Type[] types = {typeof(ParxFile), typeof(string),
                            typeof(Drive), typeof(Hpv600), typeof(Hpv900S1), typeof(Hpv900S2), typeof(Quattro), typeof(M1000), typeof(HPV1000),
                            typeof(List<ParItem>), typeof(NumericParItem), typeof(M1000NumericParItem), typeof(M1000ListParItem),
                            typeof(ListParItem), typeof(ListParItem.Position), typeof(LogicParItem), typeof(LogicConfParItem),
                            typeof(LogicFuncParItem) };

            var seri = new System.Runtime.Serialization.DataContractSerializer(typeof(ParxFile), types);
            // Members are filled through their setters, so the stored ParLib version and modify
            // time are dropped and the set-once fields take the file's values.
            return (ParxFile) seri.ReadObject(stream);
        }

    }
}
