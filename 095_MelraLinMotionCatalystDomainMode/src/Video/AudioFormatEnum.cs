using System;

namespace MelraLin.MotionCatalyst.DomainModel.Video
{
    /// <summary>
    /// https://www.ffmpeg.org/doxygen/2.8/group__lavu__sampfmts.html
    /// </summary>
    public enum AudioFormatEnum
    {
        /// <summary>
        /// Implicit values from 0 follow the packed formats, then the planar ones in the same
        /// order.
        /// </summary>
        Unsigned8, // Unsigned 8 bits
        Signed16, // Signed 16 bits
        Signed32, // Signed 32 bits
        Float, // Float
        Double, // Double
        Unsigned8P, //Unsigned 8 bits, planar
        Signed16P, // Signed 16 bits, planar
        Signed32P, // Signed 32 bits, planar
        FloatP, //Float, planar        
        DoubleP, //Double, planar        

        // Other names the video code uses for the same values (FFmpeg's sample format names).
        U8 = Unsigned8,
        S16 = Signed16,
        S32 = Signed32,
        Flt = Float,
        Dbl = Double,
        U8p = Unsigned8P,
        S16p = Signed16P,
        S32p = Signed32P,
        Fltp = FloatP,
        Dblp = DoubleP,
    }
}
