/*
 * Plain data record of four strings and a numeric Overall value, which sorting orders by Overall
 * alone.
 */
using System;

namespace SyraTro.HMI.DefectDetailView
{
	public class BCDetailInfo : IComparable
	{
		public string BarcodeType
		{
			get;
			set;
		}

		public string HRI
		{
			get;
			set;
		}

		public double Overall
		{
			get;
			set;
		}

		public string OverallClass
		{
			get;
			set;
		}

		public string Time
		{
			get;
			set;
		}

		/// <summary>
		/// Ascending by Overall; null or an object of another type compares as equal (0).
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is BCDetailInfo)
			{
				BCDetailInfo temp = (BCDetailInfo)obj;

				return (this.Overall.CompareTo(temp.Overall));
			}
			return 0;
		}
	}
}
