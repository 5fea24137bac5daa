using System.Numerics;

namespace MelraLin.Video.Core;
/// <summary>
/// Turns a colour temperature and an optional tint into per-channel gains, normalised so green is
/// always 1.
/// </summary>
public static class KelvinToGainsConverter
{
    // Bradford
    static readonly Matrix4x4 Bradford = new(
        0.8951f, 0.2664f, -0.1614f, 0f,
        -0.7502f, 1.7135f, 0.0367f, 0f,
        0.0389f, -0.0685f, 1.0296f, 0f,
        0f, 0f, 0f, 1f
    );
    /// <summary>
    /// If the inversion fails the identity matrix is used, so this field never throws during type
    /// initialisation.
    /// </summary>
    static readonly Matrix4x4 BradfordInv = Matrix4x4.Invert(Bradford, out var inv) ? inv : Matrix4x4.Identity;

    /// <summary>
    /// Rows are multiplied as rows by Mul3, not through System.Numerics transforms, so entries stay
    /// in row-major reading order.
    /// </summary>
    static readonly Matrix4x4 SrgbToXyz = new(
        0.4124564f, 0.3575761f, 0.1804375f, 0f,
        0.2126729f, 0.7151522f, 0.0721750f, 0f,
        0.0193339f, 0.1191920f, 0.9503041f, 0f,
        0f, 0f, 0f, 1f
    );
    static readonly Matrix4x4 XyzToSrgb = new(
        3.2404542f, -1.5371385f, -0.4985314f, 0f,
        -0.9692660f, 1.8760108f, 0.0415560f, 0f,
        0.0556434f, -0.2040259f, 1.0572252f, 0f,
        0f, 0f, 0f, 1f
    );

    /// <summary>
    /// Converte Temperatura (K) + Tint em ganhos RGB (Raw Gain) para Log+WB.
    /// </summary>
    public static (float R, float G, float B) ConvertKelvinToRawGains(float kelvin, float tintDuv = 0)
    {
        // Within 50 K of 6500 with no tint the result is taken as the reference white, so unit
        // gains are returned without computing.
        if (Math.Abs(kelvin - 6500) < 50 && Math.Abs(tintDuv) < 1e-4f) {
            return (1f, 1f, 1f);
        }

        // 1) Kelvin -> chromaticity (CIE xy)
        var (x, y) = KelvinToXy(kelvin);

        // 2) Tint: desloca no plano CIE 1960 (u,v)
        if (Math.Abs(tintDuv) > 1e-6f) {
            // The tint is added to v in the 1960 uv plane and then converted back, so it moves the
            // white point off the locus.
            var (u, v) = XyToUv1960(x, y);
            v += tintDuv;
            (x, y) = Uv1960ToXy(u, v);
        }

        // 3) Converte white point para XYZ (Y normalizado = 1)
        var XYZ = XyToXyz(x, y);

        // 4) Converte para linear sRGB
        var rgb = Mul3(XyzToSrgb, XYZ);

        // 5) Gains aproximados relativos ao D65 (normaliza pela cor do D65)
        //    Gain = cor_no_ponto_de_referência / cor_no_ponto_branco_desejado
        //    Assumimos referência cromática = 6500K (D65).
        var rClip = rgb.X; var gClip = rgb.Y; var bClip = rgb.Z;

        // Red and blue are scaled to match green, so a white at the target point comes out
        // neutral; the 1e-6 floor avoids dividing by zero.
        float rOut = gClip / MathF.Max(rClip, 1e-6f);
        float gOut = 1f;
        float bOut = gClip / MathF.Max(bClip, 1e-6f);

        // Suavização/clamp para evitar valores extremos
        rOut = Math.Clamp(rOut, 0.1f, 10f);
        // Both gains stay within 0.1 to 10, so an extreme temperature or tint gives at most a
        // tenfold scale.
        bOut = Math.Clamp(bOut, 0.1f, 10f);

        return (rOut, gOut, bOut);
    }

    // --- Kelvin -> xy --- (aproximação CIE (Planckian locus) bem válida para 1500–25000 K)

    static (float x, float y) KelvinToXy(float K)
    {
        // Inputs outside 1500 to 25000 K are clamped, so out-of-range values give the endpoint
        // colour instead of extrapolating.
        K = Math.Clamp(K, 1500, 25000);
        if (K >= 4000)
        {
            // Daylight locus (D series) com bons fits empíricos
            float t = 1000f / K;
            float t2 = t * t;
            float t3 = t2 * t;

            // The daylight cubic in t = 1000/K switches coefficients at 7000 K; at 6500 K, t is
            // about 0.154.
            float x = (K <= 7000)
                ? 0.244063f + 0.09911f * t + 2.9678f * t2 - 4.6070f * t3
                : 0.237040f + 0.24748f * t + 1.9018f * t2 - 2.0064f * t3;

            // y is always derived from x by the same quadratic, in both branches.
            float y = -3f * x * x + 2.87f * x - 0.275f;
            return (x, y);
        }
        else
        {
            // Blackbody (~1500-4000 K) — fit coeficientes conhecidos
            float K4 = K;
            // Below 4000 K the same coefficients as the 4000 to 7000 K branch are used, written in
            // powers of K.
            float x = -4.6070e9f / (K4 * K4 * K4) + 2.9678e6f / (K4 * K4)
                            + 0.09911e3f / K + 0.244063f;
            float y = -3f * x * x + 2.87f * x - 0.275f;
            return (x, y);
        }
    }

    /// <summary>
    /// Uses only the upper-left 3x3 block, so the fourth row and column have no effect.
    /// </summary>
    static Vector3 Mul3(Matrix4x4 m, Vector3 v)
    {
        return new Vector3(
            m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
            m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
            m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z
        );
    }

    // --- Tint em CIE 1960 uv ---
    static (float x, float y) Uv1960ToXy(float u, float v)
    {
        // xy de uv
        float den = (2f + u - 4f * v);
        // A near-zero denominator returns the D65 chromaticity instead of an infinite value.
        if (Math.Abs(den) < 1e-6f)
        {
            return (0.31270f, 0.32900f);
        }

        float y = v / den;
        float x = 3f * u / (4f + 2f * u - 8f * v);

        // Nunca retornaremos NaN/Infinity
        if (Math.Abs(4f + 2f * u - 8f * v) < 1e-6f)
        {
            // The x denominator is checked after the division, so an infinite x is computed but
            // replaced by D65 before it is returned.
            return (0.31270f, 0.32900f);
        }

        return (x, y);
    }
    static (float u, float v) XyToUv1960(float x, float y)
    {
        float den = (-2f * x + 12f * y + 3f);
        if (Math.Abs(den) < 1e-6f)
        {
            // A degenerate input returns this fixed uv pair instead of dividing by zero.
            return (0.21f, 0.488f);
        }

        return ((4f * x) / den, (6f * y) / den);
    }

    static Vector3 XyToXyz(float x, float y)
    {
        const float Y = 1.0f; // normalizado
        // With Y fixed at 1, X and Z scale by 1/y; for y near zero both are set to 1 rather than
        // dividing.
        float X = (y > 1e-6f) ? (x * (Y / y)) : 1f;
        float Z = (y > 1e-6f) ? ((1f - x - y) * (Y / y)) : 1f;
        return new Vector3(X, Y, Z);
    }
}
