/*
 * Sorts FormatDateTimePos objects by ascending AbsPosition, and equal positions compare as 0. Each
 * comparison can read AbsPosition up to twice per object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
	#region FormatDateTimePosComparer
	[System.Runtime.Serialization.DataContract]
	public class FormatDateTimePosComparer : IComparer<FormatDateTimePos>
	{
		public int Compare(FormatDateTimePos pos1, FormatDateTimePos pos2)
		{
			if (pos1.AbsPosition < pos2.AbsPosition)
			{
				return -1;
			}
			else if (pos1.AbsPosition > pos2.AbsPosition)
			{
				return 1;
			}

			return 0;
		}
	}
	#endregion
}
