namespace ParLib.Protocols.UploadDownload
{
    /// <summary>
    /// The output option units type.
    /// </summary>
    public enum UnitRemappingType {
        /// <summary>
        /// No remapping done.
        /// </summary>
        TYPE_NA = 0, 
        /// <summary>
        /// Acceleration remapping, see Document #TMPA.E.06
        /// </summary>
        TYPE_ACCEL, 
        /// <summary>
        /// Jerk remapping, see Document #TMPA.E.06
        /// </summary>
        TYPE_JERK, 
        /// <summary>
        /// Speed remapping, see Document #TMPA.E.06
        /// </summary>
        TYPE_SPEED 
    }
}
