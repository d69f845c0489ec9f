namespace ParLib.Drives
{
    /// <summary>
    ///     Specifies drive types.
    /// </summary>
    public enum EDriveType
    {
        /// <summary>
        ///     No drive type defined.
        /// </summary>
        NONE					= 0x00000000,
        /// <summary>
        ///     Drive type of HPV 1000 w/Type 5 comm option.
        /// </summary>
        HPV1000					= 0x00000001,
        /// <summary>
        ///     Drive type of FPV.
        /// </summary>
        M1000					= 0x00000002,
        /// <summary>
        ///     Drive type of QuattroPro.
        /// </summary>
        QUATTRO					= 0x00000004,
        /// <summary>
        ///     Drive type of HPV 600.
        /// </summary>
        HPV600					= 0x00000008,
        /// <summary>
        ///     Drive type of HPV 900 Series 1.
        /// </summary>
        HPV900S1				= 0x00000010,
        /// <summary>
        ///     Drive type of HPV 900 Series 2.
        /// </summary>
        HPV900S2				= 0x00000020,
        /// <summary>
        ///     Drive type of QuattroPro in program mode (Only valid after entering program mode.  Used internally).
        /// </summary>
        QUATTRO_IN_PROGRAMMING_MODE		= 0x00000040,
        /// <summary>
        ///     Drive type of all Series 2 HPVs in program mode(Only valid after entering program mode.  Used internally).
        /// </summary>
        HPV_IN_PROGRAMMING_MODE			= 0x00000080,
        /// <summary>
        ///     Generic match all drives.
        /// </summary>
        ANY					= -1,
        /// <summary>
        ///     Generic drive type that indicates the communication software has timedout waiting for a response.
        /// </summary>
        COMM_ERROR				= -2,
    }
}
