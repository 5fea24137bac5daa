/*
 * Builds a 3×3 chromatic adaptation matrix, returned as three SharpDX rows for an HLSL shader,
 * that maps linear sRGB lit by a white of a given colour temperature and Δuv tint to the D65
 * white. BuildAdaptationMatrix is the only public method: it turns Kelvin into xy with KelvinToXy,
 * shifts that point in CIE 1960 uv, lifts both whites to XYZ, and scales them in Bradford or CAT02
 * cone space. The inverse cone matrices fall back to identity only if inversion fails.
 */
using System;
using System.Numerics;

namespace MelraLin.Video.Filtering.DirectX.Effects
{
	public static class ColorScience
	{
		private static readonly Matrix4x4 Bradford
			= new Matrix4x4(
				m11: 0.8951f, m12: 0.2664f, m13: -0.1614f, m14: 0f,
				m21: -0.7502f, m22: 1.7135f, m23: 0.0367f, m24: 0f,
				m31: 0.0389f, m32: -0.0685f, m33: 1.0296f, m34: 0f,
				m41: 0f, m42: 0f, m43: 0f, m44: 1f);

		private static readonly Matrix4x4 BradfordInv
			= Matrix4x4.Invert(Bradford, out Matrix4x4 inv) ? inv : Matrix4x4.Identity;

		private static readonly Matrix4x4 Cat02
			= new Matrix4x4(
				0.7328f, 0.4296f, -0.1624f, 0.0f,
				-0.7036f, 1.6975f, 0.0061f, 0.0f,
				0.0030f, 0.0136f, 0.9834f, 0.0f,
				0f, 0f, 0f, 1f);

		private static readonly Matrix4x4 Cat02Inv
			= Matrix4x4.Invert(Cat02, out Matrix4x4 cat02Inv) ? cat02Inv : Matrix4x4.Identity;

		private static readonly Matrix4x4 SrgbToXyz
			= new Matrix4x4(
				0.4124564f, 0.3575761f, 0.1804375f, 0f,
				0.2126729f, 0.7151522f, 0.0721750f, 0f,
				0.0193339f, 0.1191920f, 0.9503041f, 0f,
				0f, 0f, 0f, 1f);

		private static readonly Matrix4x4 XyzToSrgb
			= new Matrix4x4(
				3.2404542f, -1.5371385f, -0.4985314f, 0f,
				-0.9692660f, 1.8760108f, 0.0415560f, 0f,
				0.0556434f, -0.2040259f, 1.0572252f, 0f,
				0f, 0f, 0f, 1f);

		public static void BuildAdaptationMatrix(
			float kelvin, float duv, bool bradford,
			out SharpDX.Vector4 row0, out SharpDX.Vector4 row1, out SharpDX.Vector4 row2)
		{
			// 1) Kelvin -> (x,y)
			var (xw, yw) = KelvinToXy(kelvin);

			// 2) Apply Δuv in CIE 1960 chromaticity
			var (u60, v60) = XyToUv1960(xw, yw);
			// Positive duv raises v and moves the white off the Kelvin point along the v axis;
			// zero leaves it where it was, apart from round-trip rounding.
			v60 += duv;
			(xw, yw) = Uv1960ToXy(u60, v60);

			// 3) (x,y) -> XYZ (Y=1)
			var s_srcXYZ = XyToXyz(xw, yw);               // source white
			var s_dstXYZ = XyToXyz(0.3127f, 0.3290f);       // D65

			// 4) XYZ -> cone space and build diagonal scale
			Matrix4x4 M = bradford ? Bradford : Cat02;
			Matrix4x4 Minv = bradford ? BradfordInv : Cat02Inv;

			Vector3 lms_src = Mul3(M, s_srcXYZ);
			Vector3 lms_dst = Mul3(M, s_dstXYZ);

			// This is a per-channel gain of dst/src in cone space. The 1e-6 floor keeps a zero
			// cone response from dividing by zero. When the source white equals D65, D is identity
			// and so is Mh.
			Matrix4x4 D = new Matrix4x4(
				lms_dst.X / MathF.Max(lms_src.X, 1e-6f), 0, 0, 0,
				0, lms_dst.Y / MathF.Max(lms_src.Y, 1e-6f), 0, 0,
				0, 0, lms_dst.Z / MathF.Max(lms_src.Z, 1e-6f), 0,
				0, 0, 0, 1);

			// 5) Full linear-RGB adaptation matrix Mh
			Matrix4x4 T_XYZ2RGB = Matrix4x4.Multiply(Matrix4x4.Multiply(Minv, D), M);
			// Mul3 treats matrices as acting on column vectors, so this product applies SrgbToXyz
			// first, then M, D and Minv, and finally XyzToSrgb to an RGB column.
			Matrix4x4 Mh = Matrix4x4.Multiply(Matrix4x4.Multiply(XyzToSrgb, T_XYZ2RGB), SrgbToXyz);

			// 6) Rows for HLSL (float3x4 rows are rows of Mh)
			row0 = new SharpDX.Vector4(Mh.M11, Mh.M12, Mh.M13, 0f);
			row1 = new SharpDX.Vector4(Mh.M21, Mh.M22, Mh.M23, 0f);
			row2 = new SharpDX.Vector4(Mh.M31, Mh.M32, Mh.M33, 0f);
		}

		// ---------------- CCT helpers ----------------

		private static (float x, float y) KelvinToXy(float K)
		{
			// For example, 6500 K gives t≈0.1538, x≈0.3128 and y≈0.3292, close to the D65 point.
			// Inputs outside 1500–25000 K are pinned to those ends.
			K = Math.Clamp(K, 1500f, 25000f);

			if (K >= 4000f)
			{
				float t = 1000f / K;
				float tt = t * t;
				float ttt = tt * t;

				float x = K <= 7000f
					? 0.244063f + 0.09911f * t + 2.9678f * tt - 4.6070f * ttt
					: 0.237040f + 0.24748f * t + 1.9018f * tt - 2.0064f * ttt;

				float y = -3.0f * x * x + 2.87f * x - 0.275f;
				return (x, y);
			}
			else
			{
				float T = K;
				float x = (float)(-4.6070e9 / (T * T * T)
								  + 2.9678e6 / (T * T)
								  + 99.11 / T
								  + 0.244063);
				float y = -3.0f * x * x + 2.87f * x - 0.275f;
				return (x, y);
			}
		}

		// ---------------- small math helpers ----------------

		private static Vector3 Mul3(in Matrix4x4 m, in Vector3 v) => new(
			m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
			m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
			m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);

		// CIE 1960 UCS <-> xy
		private static (float x, float y) Uv1960ToXy(float u, float v)
		{
			float den = 2f * u - 8f * v + 4f;
			float x = 3f * u / den;
			float y = 2f * v / den;
			return (x, y);
		}

		private static (float x, float y) XyToUv1960(float x, float y)
		{
			float den = (-2f * x + 12f * y + 3f);
			if (MathF.Abs(den) < 1e-6f)
			{
				return (0.2100f, 0.4880f);
			}

			float u = (4f * x) / den;
			float v = (6f * y) / den;
			return (u, v);
		}

		// xy -> XYZ with Y=1
		private static Vector3 XyToXyz(float x, float y)
		{
			float Y = 1f;
			// A y at or near zero would make X and Z blow up, so (1,1,1) is returned instead.
			float X = y > 1e-6f ? x * (Y / y) : 1f;
			float Z = y > 1e-6f ? (1 - x - y) * (Y / y) : 1f;
			return new Vector3(X, Y, Z);
		}
	}
}
