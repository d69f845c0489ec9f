/*
 * Drive model that adds a serialized control mode, either Induction or PM, to the base fields.
 */
using System.Runtime.Serialization;

namespace ParLib.Drives
{
    [DataContract]
    public class Hpv600 : Drive
    {
        public enum ControlModeType
        {
            Induction,
            PM
        }

        [DataMember]
        public ControlModeType ControlMode { get; set; }
    }
}
