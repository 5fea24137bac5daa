/*
 * Enumerates device speed levels, starting at zero.
 */
namespace MelraLin.Video.GenICam.SFNC {
    
    
        public enum DeviceCurrentSpeedEnum {
            UnknownSpeed,
            LowSpeed,
            FullSpeed,
            HighSpeed,
            SuperSpeed,
            /// <summary>
            /// Its value, 5, counts the members above it.
            /// </summary>
            NUMDEVICECURRENTSPEED,
        }
}
