namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Describes a color by its alpha, red, green and blue components.
	/// </summary>
	public sealed record Color
	{
		/// <summary>
		/// Gets the alpha value for the <see cref="Color"/> structure.
		/// </summary>
		public byte A { get; init; }

		/// <summary>
		/// Gets the blue component value for the <see cref="Color"/> structure.
		/// </summary>
		public byte B { get; init; }
		

		/// <summary>
		/// Gets the green component value of this <see cref="Color"/> structure.
		/// </summary>
		public byte G { get; init; }

		/// <summary>
		/// Gets the red component value of this <see cref="Color"/> instance.
		/// </summary>
		public byte R { get; init; }


		/// <summary>
		/// Gets the scRGB-0-1 red component value of this <see cref="Color"/> instance.
		/// </summary>
		public float ScR => R / 255.0f;

		/// <summary>
		/// Gets the scRGB-0-1 green component value for this <see cref="Color"/> instance.
		/// </summary>
		public float ScG => G / 255.0f;

		/// <summary>
		/// Gets the scRGB-0-1 blue component value for this <see cref="Color"/> instance.
		/// </summary>
		public float ScB => B / 255.0f;

		/// <summary>
		/// Specifies an RGB color with values based on the specified values of red, green, blue, and alpha.
		/// </summary>
		/// <param name="a">The alpha component.</param>
		/// <param name="r">The red component.</param>
		/// <param name="g">The green component.</param>
		/// <param name="b">The blue component.</param>
		/// <returns>The ARGB value of the color.</returns>
		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			// Each call builds a new instance, so two colours with equal channels are different
			// objects but still compare equal, because a record compares by value.
			return new Color
			{
				A = a,
				R = r,
				G = g,
				B = b
			};
		}

		/// <summary>
		/// Splits a packed 0xAARRGGBB value into its channels, highest byte first; for
		/// 0xff_f0_f8_ff this gives A=255, R=240, G=248, B=255.
		/// </summary>
		internal static Color FromARgb(uint argb)
		{
			// Each mask keeps one byte and the shift moves it down to the low byte, so the cast to
			// byte never loses set bits.
			return new Color
			{
				A = (byte)((argb & 0xff_00_00_00) >> 24),
				R = (byte)((argb & 0x00_ff_00_00) >> 16),
				G = (byte)((argb & 0x00_00_ff_00) >> 8),
				B = (byte)(argb & 0x00_00_00_ff),
			};
		}

		/// <summary>
		/// Converts a 32-bit unsigned integer value to a color.
		/// </summary>
		/// <param name="argb">A 32-bit unsigned integer value.</param>
		/// <returns>This <see cref="Color"/>.</returns>
		internal static Color FromUInt32(uint argb)
		{
			// Same unpacking as FromARgb: alpha from bits 24 to 31, red from 16 to 23, green from
			// 8 to 15, blue from 0 to 7.
			return new Color
			{
				A = (byte)((argb & 0xff_00_00_00) >> 24),
				R = (byte)((argb & 0x00_ff_00_00) >> 16),
				G = (byte)((argb & 0x00_00_ff_00) >> 8),
				B = (byte)(argb & 0x00_00_00_ff),

			};
		}

		/// <summary>
		/// Defines the <see cref="AliceBlue" />.
		/// </summary>
		public static Color AliceBlue => FromUInt32(0xff_f0_f8_ff);

		/// <summary>
		/// Defines the <see cref="AntiqueWhite" />.
		/// </summary>
		public static Color AntiqueWhite => FromUInt32(0xff_fa_eb_d7);

		/// <summary>
		/// Defines the <see cref="Aqua" />.
		/// </summary>
		public static Color Aqua => FromUInt32(0xff_00_ff_ff);

		/// <summary>
		/// Defines the <see cref="Aquamarine" />.
		/// </summary>
		public static Color Aquamarine => FromUInt32(0xff_7f_ff_d4);

		/// <summary>
		/// Defines the <see cref="Azure" />.
		/// </summary>
		public static Color Azure => FromUInt32(0xff_f0_ff_ff);

		/// <summary>
		/// Defines the <see cref="Beige" />.
		/// </summary>
		public static Color Beige => FromUInt32(0xff_f5_f5_dc);

		/// <summary>
		/// Defines the <see cref="Bisque" />.
		/// </summary>
		public static Color Bisque => FromUInt32(0xff_ff_e4_c4);

		/// <summary>
		/// Defines the <see cref="Black" />.
		/// </summary>
		public static Color Black => FromUInt32(0xff_00_00_00);

		/// <summary>
		/// Defines the <see cref="BlanchedAlmond" />.
		/// </summary>
		public static Color BlanchedAlmond => FromUInt32(0xff_ff_eb_cd);

		/// <summary>
		/// Defines the <see cref="Blue" />.
		/// </summary>
		public static Color Blue => FromUInt32(0xff_00_00_ff);

		/// <summary>
		/// Defines the <see cref="BlueViolet" />.
		/// </summary>
		public static Color BlueViolet => FromUInt32(0xff_8a_2b_e2);

		/// <summary>
		/// Defines the <see cref="Brown" />.
		/// </summary>
		public static Color Brown => FromUInt32(0xff_a5_2a_2a);

		/// <summary>
		/// Defines the <see cref="BurlyWood" />.
		/// </summary>
		public static Color BurlyWood => FromUInt32(0xff_de_b8_87);

		/// <summary>
		/// Defines the <see cref="CadetBlue" />.
		/// </summary>
		public static Color CadetBlue => FromUInt32(0xff_5f_9e_a0);

		/// <summary>
		/// Defines the <see cref="Chartreuse" />.
		/// </summary>
		public static Color Chartreuse => FromUInt32(0xff_7f_ff_00);

		/// <summary>
		/// Defines the <see cref="Chocolate" />.
		/// </summary>
		public static Color Chocolate => FromUInt32(0xff_d2_69_1e);

		/// <summary>
		/// Defines the <see cref="Coral" />.
		/// </summary>
		public static Color Coral => FromUInt32(0xff_ff_7f_50);

		/// <summary>
		/// Defines the <see cref="CornflowerBlue" />.
		/// </summary>
		public static Color CornflowerBlue => FromUInt32(0xff_64_95_ed);

		/// <summary>
		/// Defines the <see cref="Cornsilk" />.
		/// </summary>
		public static Color Cornsilk => FromUInt32(0xff_ff_f8_dc);

		/// <summary>
		/// Defines the <see cref="Crimson" />.
		/// </summary>
		public static Color Crimson => FromUInt32(0xff_dc_14_3c);

		/// <summary>
		/// Defines the <see cref="Cyan" />.
		/// </summary>
		public static Color Cyan => FromUInt32(0xff_00_ff_ff);

		/// <summary>
		/// Defines the <see cref="DarkBlue" />.
		/// </summary>
		public static Color DarkBlue => FromUInt32(0xff_00_00_8b);

		/// <summary>
		/// Defines the <see cref="DarkCyan" />.
		/// </summary>
		public static Color DarkCyan => FromUInt32(0xff_00_8b_8b);

		/// <summary>
		/// Defines the <see cref="DarkGoldenrod" />.
		/// </summary>
		public static Color DarkGoldenrod => FromUInt32(0xff_b8_86_0b);

		/// <summary>
		/// Defines the <see cref="DarkGray" />.
		/// </summary>
		public static Color DarkGray => FromUInt32(0xff_a9_a9_a9);

		/// <summary>
		/// Defines the <see cref="DarkGreen" />.
		/// </summary>
		public static Color DarkGreen => FromUInt32(0xff_00_64_00);

		/// <summary>
		/// Defines the <see cref="DarkKhaki" />.
		/// </summary>
		public static Color DarkKhaki => FromUInt32(0xff_bd_b7_6b);

		/// <summary>
		/// Defines the <see cref="DarkMagenta" />.
		/// </summary>
		public static Color DarkMagenta => FromUInt32(0xff_8b_00_8b);

		/// <summary>
		/// Defines the <see cref="DarkOliveGreen" />.
		/// </summary>
		public static Color DarkOliveGreen => FromUInt32(0xff_55_6b_2f);

		/// <summary>
		/// Defines the <see cref="DarkOrange" />.
		/// </summary>
		public static Color DarkOrange => FromUInt32(0xff_ff_8c_00);

		/// <summary>
		/// Defines the <see cref="DarkOrchid" />.
		/// </summary>
		public static Color DarkOrchid => FromUInt32(0xff_99_32_cc);

		/// <summary>
		/// Defines the <see cref="DarkRed" />.
		/// </summary>
		public static Color DarkRed => FromUInt32(0xff_8b_00_00);

		/// <summary>
		/// Defines the <see cref="DarkSalmon" />.
		/// </summary>
		public static Color DarkSalmon => FromUInt32(0xff_e9_96_7a);

		/// <summary>
		/// Defines the <see cref="DarkSeaGreen" />.
		/// </summary>
		public static Color DarkSeaGreen => FromUInt32(0xff_8f_bc_8f);

		/// <summary>
		/// Defines the <see cref="DarkSlateBlue" />.
		/// </summary>
		public static Color DarkSlateBlue => FromUInt32(0xff_48_3d_8b);

		/// <summary>
		/// Defines the <see cref="DarkSlateGray" />.
		/// </summary>
		public static Color DarkSlateGray => FromUInt32(0xff_2f_4f_4f);

		/// <summary>
		/// Defines the <see cref="DarkTurquoise" />.
		/// </summary>
		public static Color DarkTurquoise => FromUInt32(0xff_00_ce_d1);

		/// <summary>
		/// Defines the <see cref="DarkViolet" />.
		/// </summary>
		public static Color DarkViolet => FromUInt32(0xff_94_00_d3);

		/// <summary>
		/// Defines the <see cref="DeepPink" />.
		/// </summary>
		public static Color DeepPink => FromUInt32(0xff_ff_14_93);

		/// <summary>
		/// Defines the <see cref="DeepSkyBlue" />.
		/// </summary>
		public static Color DeepSkyBlue => FromUInt32(0xff_00_bf_ff);

		/// <summary>
		/// Defines the <see cref="DimGray" />.
		/// </summary>
		public static Color DimGray => FromUInt32(0xff_69_69_69);

		/// <summary>
		/// Defines the <see cref="DodgerBlue" />.
		/// </summary>
		public static Color DodgerBlue => FromUInt32(0xff_1e_90_ff);

		/// <summary>
		/// Defines the <see cref="Firebrick" />.
		/// </summary>
		public static Color Firebrick => FromUInt32(0xff_b2_22_22);

		/// <summary>
		/// Defines the <see cref="FloralWhite" />.
		/// </summary>
		public static Color FloralWhite => FromUInt32(0xff_ff_fa_f0);

		/// <summary>
		/// Defines the <see cref="ForestGreen" />.
		/// </summary>
		public static Color ForestGreen => FromUInt32(0xff_22_8b_22);

		/// <summary>
		/// Defines the <see cref="Fuchsia" />.
		/// </summary>
		public static Color Fuchsia => FromUInt32(0xff_ff_00_ff);

		/// <summary>
		/// Defines the <see cref="Gainsboro" />.
		/// </summary>
		public static Color Gainsboro => FromUInt32(0xff_dc_dc_dc);

		/// <summary>
		/// Defines the <see cref="GhostWhite" />.
		/// </summary>
		public static Color GhostWhite => FromUInt32(0xff_f8_f8_ff);

		/// <summary>
		/// Defines the <see cref="Gold" />.
		/// </summary>
		public static Color Gold => FromUInt32(0xff_ff_d7_00);

		/// <summary>
		/// Defines the <see cref="Goldenrod" />.
		/// </summary>
		public static Color Goldenrod => FromUInt32(0xff_da_a5_20);

		/// <summary>
		/// Defines the <see cref="Gray" />.
		/// </summary>
		public static Color Gray => FromUInt32(0xff_80_80_80);

		/// <summary>
		/// Defines the <see cref="Green" />.
		/// </summary>
		public static Color Green => FromUInt32(0xff_00_80_00);

		/// <summary>
		/// Defines the <see cref="GreenYellow" />.
		/// </summary>
		public static Color GreenYellow => FromUInt32(0xff_ad_ff_2f);

		/// <summary>
		/// Defines the <see cref="Honeydew" />.
		/// </summary>
		public static Color Honeydew => FromUInt32(0xff_f0_ff_f0);

		/// <summary>
		/// Defines the <see cref="HotPink" />.
		/// </summary>
		public static Color HotPink => FromUInt32(0xff_ff_69_b4);

		/// <summary>
		/// Defines the <see cref="IndianRed" />.
		/// </summary>
		public static Color IndianRed => FromUInt32(0xff_cd_5c_5c);

		/// <summary>
		/// Defines the <see cref="Indigo" />.
		/// </summary>
		public static Color Indigo => FromUInt32(0xff_4b_00_82);

		/// <summary>
		/// Defines the <see cref="Ivory" />.
		/// </summary>
		public static Color Ivory => FromUInt32(0xff_ff_ff_f0);

		/// <summary>
		/// Defines the <see cref="Khaki" />.
		/// </summary>
		public static Color Khaki => FromUInt32(0xff_f0_e6_8c);

		/// <summary>
		/// Defines the <see cref="Lavender" />.
		/// </summary>
		public static Color Lavender => FromUInt32(0xff_e6_e6_fa);

		/// <summary>
		/// Defines the <see cref="LavenderBlush" />.
		/// </summary>
		public static Color LavenderBlush => FromUInt32(0xff_ff_f0_f5);

		/// <summary>
		/// Defines the <see cref="LawnGreen" />.
		/// </summary>
		public static Color LawnGreen => FromUInt32(0xff_7c_fc_00);

		/// <summary>
		/// Defines the <see cref="LemonChiffon" />.
		/// </summary>
		public static Color LemonChiffon => FromUInt32(0xff_ff_fa_cd);

		/// <summary>
		/// Defines the <see cref="LightBlue" />.
		/// </summary>
		public static Color LightBlue => FromUInt32(0xff_ad_d8_e6);

		/// <summary>
		/// Defines the <see cref="LightCoral" />.
		/// </summary>
		public static Color LightCoral => FromUInt32(0xff_f0_80_80);

		/// <summary>
		/// Defines the <see cref="LightCyan" />.
		/// </summary>
		public static Color LightCyan => FromUInt32(0xff_e0_ff_ff);

		/// <summary>
		/// Defines the <see cref="LightGoldenrodYellow" />.
		/// </summary>
		public static Color LightGoldenrodYellow => FromUInt32(0xff_fa_fa_d2);

		/// <summary>
		/// Defines the <see cref="LightGray" />.
		/// </summary>
		public static Color LightGray => FromUInt32(0xff_d3_d3_d3);

		/// <summary>
		/// Defines the <see cref="LightGreen" />.
		/// </summary>
		public static Color LightGreen => FromUInt32(0xff_90_ee_90);

		/// <summary>
		/// Defines the <see cref="LightPink" />.
		/// </summary>
		public static Color LightPink => FromUInt32(0xff_ff_b6_c1);

		/// <summary>
		/// Defines the <see cref="LightSalmon" />.
		/// </summary>
		public static Color LightSalmon => FromUInt32(0xff_ff_a0_7a);

		/// <summary>
		/// Defines the <see cref="LightSeaGreen" />.
		/// </summary>
		public static Color LightSeaGreen => FromUInt32(0xff_20_b2_aa);

		/// <summary>
		/// Defines the <see cref="LightSkyBlue" />.
		/// </summary>
		public static Color LightSkyBlue => FromUInt32(0xff_87_ce_fa);

		/// <summary>
		/// Defines the <see cref="LightSlateGray" />.
		/// </summary>
		public static Color LightSlateGray => FromUInt32(0xff_77_88_99);

		/// <summary>
		/// Defines the <see cref="LightSteelBlue" />.
		/// </summary>
		public static Color LightSteelBlue => FromUInt32(0xff_b0_c4_de);

		/// <summary>
		/// Defines the <see cref="LightYellow" />.
		/// </summary>
		public static Color LightYellow => FromUInt32(0xff_ff_ff_e0);

		/// <summary>
		/// Defines the <see cref="Lime" />.
		/// </summary>
		public static Color Lime => FromUInt32(0xff_00_ff_00);

		/// <summary>
		/// Defines the <see cref="LimeGreen" />.
		/// </summary>
		public static Color LimeGreen => FromUInt32(0xff_32_cd_32);

		/// <summary>
		/// Defines the <see cref="Linen" />.
		/// </summary>
		public static Color Linen => FromUInt32(0xff_fa_f0_e6);

		/// <summary>
		/// Defines the <see cref="Magenta" />.
		/// </summary>
		public static Color Magenta => FromUInt32(0xff_ff_00_ff);

		/// <summary>
		/// Defines the <see cref="Maroon" />.
		/// </summary>
		public static Color Maroon => FromUInt32(0xff_80_00_00);

		/// <summary>
		/// Defines the <see cref="MediumAquamarine" />.
		/// </summary>
		public static Color MediumAquamarine => FromUInt32(0xff_66_cd_aa);

		/// <summary>
		/// Defines the <see cref="MediumBlue" />.
		/// </summary>
		public static Color MediumBlue => FromUInt32(0xff_00_00_cd);

		/// <summary>
		/// Defines the <see cref="MediumOrchid" />.
		/// </summary>
		public static Color MediumOrchid => FromUInt32(0xff_ba_55_d3);

		/// <summary>
		/// Defines the <see cref="MediumPurple" />.
		/// </summary>
		public static Color MediumPurple => FromUInt32(0xff_93_70_db);

		/// <summary>
		/// Defines the <see cref="MediumSeaGreen" />.
		/// </summary>
		public static Color MediumSeaGreen => FromUInt32(0xff_3c_b3_71);

		/// <summary>
		/// Defines the <see cref="MediumSlateBlue" />.
		/// </summary>
		public static Color MediumSlateBlue => FromUInt32(0xff_7b_68_ee);

		/// <summary>
		/// Defines the <see cref="MediumSpringGreen" />.
		/// </summary>
		public static Color MediumSpringGreen => FromUInt32(0xff_00_fa_9a);

		/// <summary>
		/// Defines the <see cref="MediumTurquoise" />.
		/// </summary>
		public static Color MediumTurquoise => FromUInt32(0xff_48_d1_cc);

		/// <summary>
		/// Defines the <see cref="MediumVioletRed" />.
		/// </summary>
		public static Color MediumVioletRed => FromUInt32(0xff_c7_15_85);

		/// <summary>
		/// Defines the <see cref="MidnightBlue" />.
		/// </summary>
		public static Color MidnightBlue => FromUInt32(0xff_19_19_70);

		/// <summary>
		/// Defines the <see cref="MintCream" />.
		/// </summary>
		public static Color MintCream => FromUInt32(0xff_f5_ff_fa);

		/// <summary>
		/// Defines the <see cref="MistyRose" />.
		/// </summary>
		public static Color MistyRose => FromUInt32(0xff_ff_e4_e1);

		/// <summary>
		/// Defines the <see cref="Moccasin" />.
		/// </summary>
		public static Color Moccasin => FromUInt32(0xff_ff_e4_b5);

		/// <summary>
		/// Defines the <see cref="NavajoWhite" />.
		/// </summary>
		public static Color NavajoWhite => FromUInt32(0xff_ff_de_ad);

		/// <summary>
		/// Defines the <see cref="Navy" />.
		/// </summary>
		public static Color Navy => FromUInt32(0xff_00_00_80);

		/// <summary>
		/// Defines the <see cref="OldLace" />.
		/// </summary>
		public static Color OldLace => FromUInt32(0xff_fd_f5_e6);

		/// <summary>
		/// Defines the <see cref="Olive" />.
		/// </summary>
		public static Color Olive => FromUInt32(0xff_80_80_00);

		/// <summary>
		/// Defines the <see cref="OliveDrab" />.
		/// </summary>
		public static Color OliveDrab => FromUInt32(0xff_6b_8e_23);

		/// <summary>
		/// Defines the <see cref="Orange" />.
		/// </summary>
		public static Color Orange => FromUInt32(0xff_ff_a5_00);

		/// <summary>
		/// Defines the <see cref="OrangeRed" />.
		/// </summary>
		public static Color OrangeRed => FromUInt32(0xff_ff_45_00);

		/// <summary>
		/// Defines the <see cref="Orchid" />.
		/// </summary>
		public static Color Orchid => FromUInt32(0xff_da_70_d6);

		/// <summary>
		/// Defines the <see cref="PaleGoldenrod" />.
		/// </summary>
		public static Color PaleGoldenrod => FromUInt32(0xff_ee_e8_aa);

		/// <summary>
		/// Defines the <see cref="PaleGreen" />.
		/// </summary>
		public static Color PaleGreen => FromUInt32(0xff_98_fb_98);

		/// <summary>
		/// Defines the <see cref="PaleTurquoise" />.
		/// </summary>
		public static Color PaleTurquoise => FromUInt32(0xff_af_ee_ee);

		/// <summary>
		/// Defines the <see cref="PaleVioletRed" />.
		/// </summary>
		public static Color PaleVioletRed => FromUInt32(0xff_db_70_93);

		/// <summary>
		/// Defines the <see cref="PapayaWhip" />.
		/// </summary>
		public static Color PapayaWhip => FromUInt32(0xff_ff_ef_d5);

		/// <summary>
		/// Defines the <see cref="PeachPuff" />.
		/// </summary>
		public static Color PeachPuff => FromUInt32(0xff_ff_da_b9);

		/// <summary>
		/// Defines the <see cref="Peru" />.
		/// </summary>
		public static Color Peru => FromUInt32(0xff_cd_85_3f);

		/// <summary>
		/// Defines the <see cref="Pink" />.
		/// </summary>
		public static Color Pink => FromUInt32(0xff_ff_c0_cb);

		/// <summary>
		/// Defines the <see cref="Plum" />.
		/// </summary>
		public static Color Plum => FromUInt32(0xff_dd_a0_dd);

		/// <summary>
		/// Defines the <see cref="PowderBlue" />.
		/// </summary>
		public static Color PowderBlue => FromUInt32(0xff_b0_e0_e6);

		/// <summary>
		/// Defines the <see cref="Purple" />.
		/// </summary>
		public static Color Purple => FromUInt32(0xff_80_00_80);

		/// <summary>
		/// Defines the <see cref="Red" />.
		/// </summary>
		public static Color Red => FromUInt32(0xff_ff_00_00);

		/// <summary>
		/// Defines the <see cref="RosyBrown" />.
		/// </summary>
		public static Color RosyBrown => FromUInt32(0xff_bc_8f_8f);

		/// <summary>
		/// Defines the <see cref="RoyalBlue" />.
		/// </summary>
		public static Color RoyalBlue => FromUInt32(0xff_41_69_e1);

		/// <summary>
		/// Defines the <see cref="SaddleBrown" />.
		/// </summary>
		public static Color SaddleBrown => FromUInt32(0xff_8b_45_13);

		/// <summary>
		/// Defines the <see cref="Salmon" />.
		/// </summary>
		public static Color Salmon => FromUInt32(0xff_fa_80_72);

		/// <summary>
		/// Defines the <see cref="SandyBrown" />.
		/// </summary>
		public static Color SandyBrown => FromUInt32(0xff_f4_a4_60);

		/// <summary>
		/// Defines the <see cref="SeaGreen" />.
		/// </summary>
		public static Color SeaGreen => FromUInt32(0xff_2e_8b_57);

		/// <summary>
		/// Defines the <see cref="SeaShell" />.
		/// </summary>
		public static Color SeaShell => FromUInt32(0xff_ff_f5_ee);

		/// <summary>
		/// Defines the <see cref="Sienna" />.
		/// </summary>
		public static Color Sienna => FromUInt32(0xff_a0_52_2d);

		/// <summary>
		/// Defines the <see cref="Silver" />.
		/// </summary>
		public static Color Silver => FromUInt32(0xff_c0_c0_c0);

		/// <summary>
		/// Defines the <see cref="SkyBlue" />.
		/// </summary>
		public static Color SkyBlue => FromUInt32(0xff_87_ce_eb);

		/// <summary>
		/// Defines the <see cref="SlateBlue" />.
		/// </summary>
		public static Color SlateBlue => FromUInt32(0xff_6a_5a_cd);

		/// <summary>
		/// Defines the <see cref="SlateGray" />.
		/// </summary>
		public static Color SlateGray => FromUInt32(0xff_70_80_90);

		/// <summary>
		/// Defines the <see cref="Snow" />.
		/// </summary>
		public static Color Snow => FromUInt32(0xff_ff_fa_fa);

		/// <summary>
		/// Defines the <see cref="SpringGreen" />.
		/// </summary>
		public static Color SpringGreen => FromUInt32(0xff_00_ff_7f);

		/// <summary>
		/// Defines the <see cref="SteelBlue" />.
		/// </summary>
		public static Color SteelBlue => FromUInt32(0xff_46_82_b4);

		/// <summary>
		/// Defines the <see cref="Tan" />.
		/// </summary>
		public static Color Tan => FromUInt32(0xff_d2_b4_8c);

		/// <summary>
		/// Defines the <see cref="Teal" />.
		/// </summary>
		public static Color Teal => FromUInt32(0xff_00_80_80);

		/// <summary>
		/// Defines the <see cref="Thistle" />.
		/// </summary>
		public static Color Thistle => FromUInt32(0xff_d8_bf_d8);

		/// <summary>
		/// Defines the <see cref="Tomato" />.
		/// </summary>
		public static Color Tomato => FromUInt32(0xff_ff_63_47);

		/// <summary>
		/// Defines the <see cref="Transparent" />.
		/// </summary>
		public static Color Transparent => FromUInt32(0xff_ff_ff);

		/// <summary>
		/// Defines the <see cref="Turquoise" />.
		/// </summary>
		public static Color Turquoise => FromUInt32(0xff_40_e0_d0);

		/// <summary>
		/// Defines the <see cref="Violet" />.
		/// </summary>
		public static Color Violet => FromUInt32(0xff_ee_82_ee);

		/// <summary>
		/// Defines the <see cref="Wheat" />.
		/// </summary>
		public static Color Wheat => FromUInt32(0xff_f5_de_b3);

		/// <summary>
		/// Defines the <see cref="White" />.
		/// </summary>
		public static Color White => FromUInt32(0xff_ff_ff_ff);

		/// <summary>
		/// Defines the <see cref="WhiteSmoke" />.
		/// </summary>
		public static Color WhiteSmoke => FromUInt32(0xff_f5_f5_f5);

		/// <summary>
		/// Defines the <see cref="Yellow" />.
		/// </summary>
		public static Color Yellow => FromUInt32(0xff_ff_ff_00);

		/// <summary>
		/// Defines the <see cref="YellowGreen" />.
		/// </summary>
		public static Color YellowGreen => FromUInt32(0xff_9a_cd_32);
	}
}
