namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    #region Agnostic Enums ...

    /// <summary>
    /// Last known types of SIUnits in enum ...
    /// </summary>
    public enum LegacyV1_SIUnitTypes
    {
        // *startenum*

        /// <summary>
        /// The undefined (don't use/invalid)
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// The error (should crash using this type)
        /// </summary>
        Error = 1,
        /// <summary>
        /// The generic (for anything undefined after this point)
        /// </summary>
        Generic,
        /// <summary>
        /// The kilo newton.
        /// </summary>
        KiloNewton,
        /// <summary>
        /// The kilogram.
        /// </summary>
        Kilogram,
        /// <summary>
        /// The percent.
        /// </summary>
        Percent,
        /// <summary>
        /// The seconds.
        /// </summary>
        Seconds,
        /// <summary>
        /// The newton.
        /// </summary>
        Newton,
        /// <summary>
        /// The newtonmeter.
        /// </summary>
        Newtonmeter,
        /// <summary>
        /// The meter.
        /// </summary>
        Meter,
        /// <summary>
        /// The centimeter.
        /// </summary>
        Centimeter,
        /// <summary>
        /// The millimeter.
        /// </summary>
        Millimeter,
        /// <summary>
        /// The volt.
        /// </summary>
        Volt
        // *endenum*
    }
    #endregion

    #region Force Plate Dependent Enums ...
    /// <summary>
    /// Types of force plate data collection devices - this should be located in a database table instead.
    /// </summary>
    public enum LegacyV1_ForcePlateDeviceType
    {
        // *startenum*
        /// <summary>
        /// No device.
        /// </summary>
        None = 0,
        /// <summary>
        /// The test device
        /// </summary>
        TestDevice = 1,
        /// <summary>
        /// The spider8 device
        /// </summary>
        Spider8 = 2,
        /// <summary>
        /// The ni9237 device
        /// </summary>
        NI9237 = 3
        // *endenum*
    }

    /// <summary>
    /// Enumerated Pressure Data Filter Types ...
    /// </summary>
    public enum LegacyV1_PressureDataFilterType
    {
        // *startenum*
    
        None = 0,

        /// <summary>
        /// The area noise filter2 d
        /// </summary>
        AreaNoiseFilter2D = 1
        
        // *endenum*
    }
    #endregion
}
