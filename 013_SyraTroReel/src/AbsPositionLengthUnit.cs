/*
 * Holds a normalized reel position and exposes it as an absolute position: the access object
 * converts it, then an offset of minus the cut length before it is added.
 * CompleteAbsPosCoordinates must attach the access object before AbsPos is read, or AbsPos throws.
 */
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
	[System.Runtime.Serialization.DataContract]
	public class AbsPositionLengthUnit
	{
		[System.Runtime.Serialization.DataMember]
		protected double pos = 0.0;

		[System.Runtime.Serialization.DataMember]
		private double offset = 0.0;

		[System.Runtime.Serialization.DataMember]
		private ReelProtocolPositionAccessData locPosAccess = null;

		protected AbsPositionLengthUnit()
		{
			pos = 0.0;
			locPosAccess = null;
			offset = 0.0;
		}

		[System.Runtime.Serialization.DataMember]
		public double AbsPos
		{
			get
			{
				if (null != locPosAccess)
				{
					return locPosAccess.ReelPosition(pos) + offset;
				}
				else
				{
					throw new ReelDataException("Access protocol not initialized error!");
				}
			}
			private set { }
		}

		public void ReCalcAbsPosCoordinates(CutPositions cutPosList)
		{
			// State initial
			offset = 0.0;

			// Offset is zeroed first so that AbsPos yields the uncorrected reel position for the
			// cut lookup. For example, a reel position of 120 with 15 of cuts before it gives
			// offset -15 and AbsPos 105.
			if (null != cutPosList)
			{
				offset = -cutPosList.GetCutLengthBefore(AbsPos);
			}
		}

		public void CompleteAbsPosCoordinates(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			locPosAccess = posAccess;

			// State initial
			offset = 0.0;

			if (null != cutPosList)
			{
				offset = -cutPosList.GetCutLengthBefore(AbsPos);
			}
		}
	}
}
