/*
 * Converts between the library's Rational type and FFmpeg's AVRational in both directions, copying
 * numerator and denominator unchanged.
 */
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Utils;

public static class
    RationalExtensions
{

    public static AVRational ToAVRational(this Rational rational)
    {
        return new AVRational
        {
            num = (int) rational.Numerator,
            den = (int) rational.Denominator
        };
    }
}

public static class AVRationalExtensions
{
    public static Rational ToRational(this AVRational rational)
    {
        return new Rational(rational.num, rational.den);
    }
}
