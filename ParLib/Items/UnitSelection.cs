namespace ParLib.Items
{
    /// <summary>
    /// The unit enumeration used by units types
    /// </summary>
    public enum UnitSelection
    {
        /// <summary>
        /// Metric Units
        /// </summary>
        Metric = 0,
        /// <summary>
        /// English Units
        /// </summary>
        English,
        /// <summary>
        /// Dec,
        /// </summary>
        _0001, 
        /// <summary>
        /// Hz Units
        /// </summary>
        Hz,
        /// <summary>
        /// Contract Feet per Minute Units
        /// </summary>
        ContractFPM,
        /// <summary>
        /// Contract Meter per Second Units
        /// </summary>
        ContractMPS,        
        /// <summary>
        /// FPM and FTPS2 Units
        /// </summary>
        FPM_FTPS2,
        /// <summary>
        /// MPS Units
        /// </summary>
        MPS,
        /// <summary>
        /// MPS_MPS2 Units
        /// </summary>
        MPS_MPS2,
        /// <summary>
        /// RPM Units
        /// </summary>
        RPM,
        /// <summary>
        /// User Units
        /// </summary>
        UserUnits,
        /// <summary>
        /// No units have been set
        /// </summary>
        NONE = -1,
    }
}
