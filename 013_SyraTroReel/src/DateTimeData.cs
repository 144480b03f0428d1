using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel
{
	/// <summary>
	/// Time and date are kept as strings taken from the current culture's DateTimeOffset text, and
	/// comparisons parse them back with the current culture.
	/// </summary>
	[System.Runtime.Serialization.DataContract(IsReference = true)]
	public class DateTimeData
	{
		[System.Runtime.Serialization.DataMember]
		protected string time = null;

		[System.Runtime.Serialization.DataMember]
		protected string date = null;

		protected DateTimeData()
		{
			SetToCurrent();
		}

		protected DateTimeData(DateTimeData src)
		{
			if (null != src)
			{
				// Time
				if (null != src.Time)
				{
					time = src.Time;
				}
				else 
				{
					time = null;
				}

				// Date
				if (null != src.Date)
				{
					date = src.Date;
				}
				else
				{
					date = null;
				}
			}
		}

		[System.Runtime.Serialization.DataMember]
		public string Time
		{
			get { return time; }
			private set { }
		}

		[System.Runtime.Serialization.DataMember]
		public string Date
		{
			get { return date; }
			private set { }
		}

		protected void link(DateTimeData src)
		{
			if (null != src)
			{
				time = src.Time;
				date = src.Date;
			}
		}

		/// <summary>
		/// Expects DateTimeOffset.ToString() to yield exactly three space-separated parts (date,
		/// time, offset); any other culture layout throws ReelDataException.
		/// </summary>
		protected void SetToCurrent()
		{
			DateTimeOffset dtOffset = DateTimeOffset.Now;
			string str = dtOffset.ToString();

			string[] DateTimeStr = str.Split(' ');
			if (DateTimeStr.Count() != 3)
			{
				throw new ReelDataException("DateTime format mismatch error!");
			}

			date = DateTimeStr[0]; // date
			// Drops the last three characters of the time part before storing it.
			time = DateTimeStr[1].Remove(DateTimeStr[1].Length - 3); // time in ms
		}

		internal void SetToLocalCurrent()
		{
			DateTimeOffset dtOffset = DateTimeOffset.Now;
			string str = dtOffset.ToString();

			string[] DateTimeStr = str.Split(' ');
			if (DateTimeStr.Count() != 3)
			{
				throw new ReelDataException("DateTime format mismatch error!");
			}

			date = DateTimeStr[0]; // date
			// Unlike SetToCurrent, keeps the whole time part.
			time = DateTimeStr[1]; // time with ms
		}

		/// <summary>
		/// Chronological comparison of the parsed values: date first, then time on an equal date.
		/// The stored text must parse under the current culture; a null date or time throws.
		/// </summary>
		public bool NewerOrAtTimeThan(DateTimeData tpCompare)
		{
			bool bIsNewerOrAtTime;

			int iDiffDate = DateTime.Parse(this.date).Date.CompareTo(DateTime.Parse(tpCompare.Date).Date);
			int iDiffTime = DateTime.Parse(this.time).TimeOfDay.CompareTo(DateTime.Parse(tpCompare.Time).TimeOfDay);
			bIsNewerOrAtTime = (iDiffDate > 0) || ((iDiffDate == 0) && (iDiffTime >= 0));

			return bIsNewerOrAtTime;
		}
	}
}
