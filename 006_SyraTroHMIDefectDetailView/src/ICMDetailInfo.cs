/*
 * Data record for one color measurement, read by ICMDataView, which expects NominalLab and
 * ActualLab to hold L, a, b in that order. Sorting orders records by DeltaE ascending, and any
 * argument of another type compares as 0.
 */
using System;

namespace SyraTro.HMI.DefectDetailView
{
	public class ICMDetailInfo : IComparable
	{
		public string Method
		{
			get;
			set;
		}

		public double DeltaE
		{
			get;
			set;
		}

		public double Tolerance
		{
			get;
			set;
		}

		public double[] NominalLab
		{
			get;
			set;
		}

		public double[] ActualLab
		{
			get;
			set;
		}

		public string GroupPosition
		{
			get;
			set;
		}

		public string Time
		{
			get;
			set;
		}

		public int CompareTo(object obj)
		{
			if (obj is ICMDetailInfo)
			{
				ICMDetailInfo temp = (ICMDetailInfo)obj;

				return (this.DeltaE.CompareTo(temp.DeltaE));
			}
			return 0;
		}
	}
}
