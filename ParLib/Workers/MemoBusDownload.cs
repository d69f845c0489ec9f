namespace ParLib.Workers
{
    /// <summary>
    /// The operating mode of the drive.
    /// </summary>
    public enum ControlMode
    {
        /// <summary>
        /// No control mode set.
        /// </summary>
        None    = 0,
        /// <summary>
        /// Vf(V/f or Volts per Hertz) mode requires an Asynchronous motor type.
        /// </summary>
        Vf      = 0x00000001,
        /// <summary>
        /// OLV(Open Loop Vector) mode requires an Asynchronous motor type.
        /// </summary>
        OLV     = 0x00000002,
        /// <summary>
        /// CLV(Closed Loop Vector) requires a NULL encoder installed or an Encoder type motor fitted.
        /// </summary>
        CLV     = 0x00000004,
        /// <summary>
        /// PM(Permanent Magnetic) requires a PM Motor type.
        /// </summary>
        PM      = 0x00000008,
        /// <summary>
        /// No motor type set
        /// </summary>
        NULL    = 0x00000009,
    }

    /// <summary>
    /// M1000 Unit Selections for Drive Mode Types used by programming environment.
    /// </summary>
    public enum M1000UnitSelection
    {
        /// <summary>
        /// Units Stored as Hz.
        /// </summary>
        HZ      = 0,
        /// <summary>
        /// Units Stored as Position Value.
        /// </summary>
        DEC     = 1,
        /// <summary>
        /// Units Stored as Rotations per Minute.
        /// </summary>
        RMIN    = 2,
        /// <summary>
        /// Units Stored as User Defined.
        /// </summary>
        USERUNITS   = 3,
        /// <summary>
        /// Units Stored as Meters per Second.
        /// </summary>
        MS  = 4,
        /// <summary>
        /// Units Stored as MS and MSMS2.
        /// </summary>
        MSMS2   = 5,
        /// <summary>
        /// Units Stored as FeetPerMinute.
        /// </summary>
        FTMIN   = 6,
        /// <summary>
        /// Units Stored as Contract Meter per Second.
        /// </summary>
        CONTRACTMS  = 7,
        /// <summary>
        /// Units Stored as Contract Feet per Minute.
        /// </summary>
        CONTRACTFPM = 8,
        /// <summary>
        /// No Units type Set
        /// </summary>
        NULL = 9,
    }

    /// <summary>
    /// Drive detected handler.
    /// </summary>
    /// <param name="sender">the object the event was sent from.</param>
    /// <param name="e">the event arguments being passed.</param>
    public delegate void DriveDetectedHandler(object sender, DriveDetectedEventArgs e);

    /// <summary>
    /// Enumeration of the Memobus Menu States.
    /// </summary>
    public enum MemoBusMenuState
    {
        /// <summary>
        /// The menus being used are IXBEZA Standard.
        /// </summary>
        IXBEZA = 0,
        /// <summary>
        /// The menus being used are M1000 Standard.
        /// </summary>
        M1000   = 1,
    }

    /// <summary>
    /// Memobus Download States
    /// </summary>
    public enum MemobusDownloadState
    {
        /// <summary>
        /// Start the Download cycle.
        /// </summary>
        START = 0                  ,
        /// <summary>
        /// Stop the Download cycle.
        /// </summary>
        STOP                       ,
        /// <summary>
        /// Download the Maximum value of the next parameter.
        /// </summary>
        MAX                        ,
        /// <summary>
        /// Download the Minimum value of the next parameter.
        /// </summary>
        MIN                        ,
        /// <summary>
        /// Download the File defined Details of the next parameter.
        /// </summary>
        DETAIL                     ,
        /// <summary>
        /// Download the File defined Value of the next parameter.
        /// </summary>
        VALUE                      ,
        /// <summary>
        /// Download the Next available parameter.
        /// </summary>
        NEXT                       ,
        /// <summary>
        /// Undefined
        /// </summary>
        INITIAL                    ,
        /// <summary>
        /// Download the File defined Units of the next parameter.
        /// </summary>
        UNIT                       ,
        /// <summary>
        /// (Undocumented Memobus)
        /// </summary>
        CONTROL                    ,
        /// <summary>
        /// Download the K. Version of the current drive.
        /// </summary>
        VERSION                    ,
        /// <summary>
        /// Undefined
        /// </summary>
        MODIFIED                   ,
        /// <summary>
        /// Undefined
        /// </summary>
        SKIP                       ,
    }
}
