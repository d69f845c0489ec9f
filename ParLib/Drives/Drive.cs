/*
 * Base description of a connected drive, serialized by data contract. The known types let a
 * Drive-typed member carry any of the listed models.
 */
using System;
using System.Runtime.Serialization;

namespace ParLib.Drives
{
    [DataContract]
    [KnownType(typeof(Hpv600))]
    [KnownType(typeof(Hpv900S1))]
    [KnownType(typeof(Hpv900S2))]
    [KnownType(typeof(Quattro))]
    [KnownType(typeof(M1000))]
    [KnownType(typeof(HPV1000))]
    public class Drive
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }
        
        [DataMember]
        public string TreeDisplayVersion { get; set; }

        public override string ToString()
        {
            // Joins name and version with a hyphen. A null part formats as empty.
            return string.Format("{0}-{1}", Name, Version);
        }

        public virtual bool IsIxbeza
        {
            get
            {
                return false;
            }
        }

        public bool CompareDriveType(Drive that)
        {
            // Matches exact runtime types only. The argument must not be null.
            return this.GetType().Equals(that.GetType());
        }
    }
}
