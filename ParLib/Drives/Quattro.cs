/*
 * Drive model that adds a serialized control mode, chosen from seven lettered codes, to the base
 * fields.
 */
using System.Runtime.Serialization;

namespace ParLib.Drives
{
    [DataContract]
    public class Quattro : Drive
    {
        public enum ControlModeType
        {
            AT,
            AU,
            DK,
            DS,
            DT,
            DU,
            PU
        }

        [DataMember]
        public ControlModeType ControlMode { get; set; }
    }
}
