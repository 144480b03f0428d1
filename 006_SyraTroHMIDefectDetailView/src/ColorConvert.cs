/*
 * Turns CIE L*a*b* colors into 8-bit RGB for display: LabtoRGB runs LabtoXYZ against the D65
 * white, then XYZtoRGB applies the XYZ-to-linear-sRGB matrix and a transfer curve.
 */
using System;

namespace SyraTro.HMI.DefectDetailView
{
	public static class ColorConvert
	{
		public static RGB XYZtoRGB(double x, double y, double z)
		{
			var fp = new double[3];
			fp[0] =  3.2406 * x - 1.5372 * y - 0.4986 * z;
			fp[1] = -0.9689 * x + 1.8758 * y + 0.0415 * z;
			fp[2] =  0.0557 * x - 0.2040 * y + 1.0570 * z;
			for (var i = 0; i < 3; i++)
			{
				// Each matrix output goes through a piecewise curve: 4.5*v up to 0.018, else
				// 1.099*v^(1/2.2) - 0.099; e.g. 0.5 gives 0.703, which scales to 179.
				fp[i] = fp[i] <= 0.018 ? (4.5 * fp[i]) : ((1 + 0.099) * Math.Pow(fp[i], 1.0 / 2.2) - 0.099);
			}

			// Rounded to three decimals via text, then to the nearest int; the RGB constructor
			// clamps the result to 0..255.
			return new RGB(Convert.ToInt32(double.Parse(string.Format("{0:N3}", fp[0] * 255))), 
				Convert.ToInt32(double.Parse(string.Format("{0:N3}", fp[1] * 255))), 
				Convert.ToInt32(double.Parse(string.Format("{0:N3}", fp[2] * 255))));
		}
		/// <summary>
		/// L=100, a=b=0 gives fx=fy=fz=1 and so exactly the D65 white.
		/// </summary>
		public static CIEXYZ LabtoXYZ(double l, double a, double b)
		{
			var t = 6.0 / 29.0;
			var fy = (l + 16) / 116;
			var fx = fy + a / 500;
			var fz = fy - b / 200;
			return new CIEXYZ
			{
			    X = (fx > t) ? CIEXYZ.D65.X * (fx * fx * fx) : ((fx - 16.0/116.0) * 3 * (t*t)*CIEXYZ.D65.X),
			    Y = (fy > t) ? CIEXYZ.D65.Y * (fy * fy * fy) : ((fy - 16.0/116.0) * 3 * (t*t)*CIEXYZ.D65.Y),
			    Z = (fz > t) ? CIEXYZ.D65.Z * (fz * fz * fz) : ((fz - 16.0/116.0)*3*(t*t)*CIEXYZ.D65.Z)
			};
		}
		public static RGB LabtoRGB(double l, double a, double b)
		{
			var xyz=LabtoXYZ(l,a,b);
			return XYZtoRGB(xyz.X, xyz.Y, xyz.Z);
		}
	}
}
