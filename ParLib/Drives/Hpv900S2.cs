/*
 * Drive model with a release code and a flag that tells how Version is laid out.
 */
using System;
using System.Runtime.Serialization;

namespace ParLib.Drives
{
    [DataContract]
    public class Hpv900S2 : Drive
    {
        [DataMember]
        public string ReleaseVersion { get; set; }

        [DataMember]
        public bool IncludesFullVersion { get; set; }

        public string ReleaseTypeString
        {
            get
            {
                // Codes 01 to 08 map to short labels. Any other code, including null, is returned
                // unchanged.
                switch (ReleaseVersion)
                {
                    case "01": return "Std";
                    case "02": return "Polish";
                    case "03": return "AF";
                    case "04": return "OVF30";
                    case "05": return "Std/DCP";
                    case "06": return "AF/DCP";
                    case "07": return "AF/OVF30";
                    case "08": return "Jalvaro";
                    default: return ReleaseVersion;
                }
            }
        }

        public string FormatedVersion
        {
            get
            {
                // A full version drops its first and last two characters and appends those last
                // two after a dot, so "012345" gives "123.45". Otherwise the first two characters
                // are dropped, giving "2345". Version must be long enough or Substring throws.
                if (IncludesFullVersion)
                {
                    string modificationChar = Version.Substring(Version.Length - 2);
                    return Version.Substring(1, Version.Length - 3) + "." + modificationChar;
                }
                else
                {
                    return Version.Substring(2);
                }
            }
        }
    }
}
