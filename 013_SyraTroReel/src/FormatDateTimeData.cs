/*
 * Identifies a place on the reel by format number and turns it into absolute positions. The access
 * object maps the number to reel coordinates, and the cut list subtracts removed lengths.
 * CompleteAndCalcAbsPosition attaches both objects. Without the access object, the position
 * getters return 0.0 while navigation throws. FollowingPos, PreviousPos and the MoveTo methods
 * change the format number, and copies share the access and cut objects. The base
 * GetRawAbsPosition, GetOrigFormat and AddToReportElem throw, so only overrides give them a
 * result.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using SyraTro.Logging;

namespace SyraTro.Reel
{
	[System.Runtime.Serialization.DataContract]
	public class FormatDateTimeData : DateTimeData
	{
		/// <summary>
		/// Every position lookup and the occurrence ordering key on this index. It is stored signed
		/// but exposed as uint.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		protected int formatNb = 0;

		/// <summary>
		/// Tells whether isLargestFormatFlag holds a value set by MoveTo or MoveToEnd.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		protected bool isLargestFormatFlagValid;

		[System.Runtime.Serialization.DataMember]
		protected bool isLargestFormatFlag;

		[System.Runtime.Serialization.DataMember]
		protected ReelProtocolPositionAccessData locPosAccess = null;

		/// <summary>
		/// Assigned by reference, so linked copies share one cut list.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		protected CutPositions offsetsList = null;

		protected FormatDateTimeData()
		{
			// init is virtual, so an override runs here before the derived constructor body.
			init();
		}

		protected FormatDateTimeData(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			init();

			CompleteAndCalcAbsPosition(posAccess, cutPosList);
		}

		/// <summary>
		/// The implicit base constructor stamps the current date and time first. link then
		/// overwrites them with the source's values.
		/// </summary>
		public FormatDateTimeData(FormatDateTimeData src)
		{
			init();

			if (null != src)
			{
				link(src);
			}
		}

		/// <summary>
		/// Orders by format number only, regardless of direction mode: format 3 against format 7
		/// gives -1.
		/// </summary>
		internal static int CompareByOccurence(FormatDateTimeData x, FormatDateTimeData y)
		{
			// Les objets sont triés croissant en fonction de leur position sur le rouleau.
			if (x.formatNb < y.formatNb)
			{
				// x est pru avant y
				return -1; // y est positionné après x
			}
			else if (x.formatNb > y.formatNb)
			{
				// x est pru après y
				return 1; // y est positionné avant x
			}

			return 0; // x et y sont au même endroit du rouleau
		}

		/// <param name="startFlag">true = début de format, false = fin de format.</param>
		internal virtual bool GetRawAbsPosition(bool startFlag, ReelProtocolPositionAccessData posAccess, out double absPos)
		{
			throw new ReelDataException("Internal error!");
		}

		internal virtual double GetOrigFormat(double fLength)
		{
			throw new ReelDataException("Internal error!");
		}

		internal bool IsSameFormat(FormatDateTimeData data)
		{
			return (formatNb == data.formatNb);
		}

		internal bool IsReelStartFormat()
		{
			if (null != locPosAccess)
			{
				return locPosAccess.IsCurrentDirReelStart(formatNb);
			}

			return false;
		}

		internal virtual bool IsValid()
		{
			if (null != locPosAccess)
			{
				return locPosAccess.IsFormatInCurrentRelPart(formatNb);
			}

			return false;
		}

		/// <summary>
		/// Returns a reel position without cut correction, unlike MovedAbsPositionForInternalDist.
		/// Without an access object it returns false and sets absPos to 0.0.
		/// </summary>
		protected virtual bool GetRawAbsPositionInternalOff(double offset, ReelProtocolPositionAccessData posAccess, out double absPos)
		{
			absPos = 0.0;

			if (null != posAccess)
			{
				double normPos = posAccess.PosFromFormatNbOffset(formatNb, offset);
				absPos = posAccess.ReelPosition(normPos);

				return true;
			}

			return false;
		}

		#region Format number

		[System.Runtime.Serialization.DataMember]
		public uint FormatNb
		{
			get { return (uint)formatNb; }
			// The empty setter discards any deserialized value, so this member is only written
			// out.
			set { }
		}
		#endregion

		#region Position en mètres
		[System.Runtime.Serialization.DataMember]
		public virtual double AbsPosition
		{
			get { return AbsFormatMeanPosition; }
			set { }
		}

		[System.Runtime.Serialization.DataMember]
		public virtual double AbsStartPosition
		{
			get { return AbsFormatStartPosition; }
			set { }
		}

		[System.Runtime.Serialization.DataMember]
		public virtual double AbsEndPosition
		{
			get { return AbsFormatEndPosition; }
			set { }
		}

		/// <summary>
		/// Takes whichever end has the lower reel coordinate, so the result does not depend on
		/// which way formats run. With ends 52.0 and 50.4 it takes 50.4 before cut correction.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public double AbsFormatStartPosition
		{
			get
			{
				if (null != locPosAccess)
				{
					double dStart = locPosAccess.ReelPosition(locPosAccess.FormatStartPosFromFormatNb(formatNb));
					double dEnd = locPosAccess.ReelPosition(locPosAccess.FormatEndPosFromFormatNb(formatNb));
					double dMin = Math.Min(dStart, dEnd);
					return OffsetCorrectedPos(dMin);
				}

				return 0.0;
			}
			private set { }
		}

		[System.Runtime.Serialization.DataMember]
		public double AbsFormatEndPosition
		{
			get
			{
				if (null != locPosAccess)
				{
					double dStart = locPosAccess.ReelPosition(locPosAccess.FormatStartPosFromFormatNb(formatNb));
					double dEnd = locPosAccess.ReelPosition(locPosAccess.FormatEndPosFromFormatNb(formatNb));
					double dMax = Math.Max(dStart, dEnd);
					return OffsetCorrectedPos(dMax);
				}

				return 0.0;
			}
			private set { }
		}

		/// <summary>
		/// When the lower end falls inside a cut, the start moves forward by the number of formats
		/// between that end and the cut's middle. For example, the end maps to format 10 and the
		/// middle lies in format 12, so delta 2 gives the start of formatNb + 2.
		/// </summary>
		public double GetFormatStartPosition(bool largestFormat)
		{
			if (null != locPosAccess)
			{
				double dStart = locPosAccess.ReelPosition(locPosAccess.FormatStartPosFromFormatNb(formatNb));
				double dEnd = locPosAccess.ReelPosition(locPosAccess.FormatEndPosFromFormatNb(formatNb));
				double dMin = Math.Min(dStart, dEnd);

				// Traitement des coupures: début du format
				if (null != offsetsList)
				{
					// Is current format position within cut limits?
					double dIBegin, dIMiddle, dIEnd;
					if (offsetsList.GetCurrentCut(dMin, out dIBegin, out dIMiddle, out dIEnd))
					{
						// Position is within a cut.

						uint uEndFormat = locPosAccess.FormatNbFromReelPos(dIMiddle, largestFormat);
						// The rounding flag is inverted relative to the middle lookup, so the two
						// format numbers straddle the cut boundary.
						uint uBeginFormat = locPosAccess.FormatNbFromReelPos(dMin, !largestFormat);

						int deltaFormat = (int)(uEndFormat - uBeginFormat);

						// Is one or more formats within cut?
						if (0 < deltaFormat)
						{
							// One or more formats within cut
							dMin = locPosAccess.ReelPosition(locPosAccess.FormatStartPosFromFormatNb(formatNb + deltaFormat));
						}
						else
						{
							// A zero or negative difference means no whole format separates the
							// start from the cut's middle.
							throw new Exception("Format should start at or after cut. Got cutStart=" + dMin + ", formatStart=" + dIMiddle + ", format: " + uBeginFormat + ", " + uEndFormat);
						}
					}
				}

				return OffsetCorrectedPos(dMin);
			}

			return 0.0;
		}

		/// <summary>
		/// Mirrors GetFormatStartPosition for the upper end. If the end maps to format 10 and the
		/// cut middle to format 8, delta -2 gives the end of formatNb - 2.
		/// </summary>
		public double GetFormatEndPosition(bool largestFormat)
		{
			if (null != locPosAccess)
			{
				double dStart = locPosAccess.ReelPosition(locPosAccess.FormatStartPosFromFormatNb(formatNb));
				double dEnd = locPosAccess.ReelPosition(locPosAccess.FormatEndPosFromFormatNb(formatNb));
				double dMax = Math.Max(dStart, dEnd);

				// Traitement des coupures: fin du format
				if (null != offsetsList)
				{
					// Is current format position within cut limits?
					double dIBegin, dIMiddle, dIEnd;
					if (offsetsList.GetCurrentCut(dMax, out dIBegin, out dIMiddle, out dIEnd))
					{
						// Position is within a cut.

						uint uBeginFormat = locPosAccess.FormatNbFromReelPos(dIMiddle, largestFormat);
						uint uEndFormat = locPosAccess.FormatNbFromReelPos(dMax, !largestFormat);

						int deltaFormat = (int)(uBeginFormat - uEndFormat);

						// Is one or more formats within cut?
						if (0 > deltaFormat)
						{
							// One or more formats within cut
							dMax = locPosAccess.ReelPosition(locPosAccess.FormatEndPosFromFormatNb(formatNb + deltaFormat));
						}
						else
						{
							throw new Exception("Format should end at or before cut. Got formatEnd=" + dIMiddle + ", cutEnd=" + dMax + ", format: " + uBeginFormat + ", " + uEndFormat);
						}
					}
				}

				return OffsetCorrectedPos(dMax);
			}

			return 0.0;
		}

		[System.Runtime.Serialization.DataMember]
		public double AbsFormatMeanPosition
		{
			get
			{
				// The mean position is the format's position at internal distance zero.
				return MovedAbsPositionForInternalDist(0.0);
			}
			set { }
		}

		/// <summary>
		/// Converts format number plus distance within the format to a normalized position, then to
		/// a reel position, then subtracts the cuts before it.
		/// </summary>
		protected double MovedAbsPositionForInternalDist(double moveDist)
		{
			if (null != locPosAccess)
			{
				// La longueur conventionnelle du format réellement utilisée.
				double normPos = locPosAccess.PosFromFormatNbOffset(formatNb, moveDist);
				normPos = locPosAccess.ReelPosition(normPos);

				return OffsetCorrectedPos(normPos);
			}

			return 0.0;
		}

		/// <summary>
		/// For example, 120 with 15 of cuts before it gives 105.
		/// </summary>
		private double OffsetCorrectedPos(double pos)
		{
			if (null != offsetsList)
			{
				pos -= offsetsList.GetCutLengthBefore(pos);
			}

			return pos;
		}
		#endregion

		internal void UpdateAbsPosition(CutPositions cutPosList)
		{
			// Positions are computed on every read, so storing the list is enough to update them.
			offsetsList = cutPosList;
		}

		internal virtual void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			locPosAccess = posAccess;

			UpdateAbsPosition(cutPosList);
		}

		/// <summary>
		/// The base version ignores the argument and returns the mean position.
		/// </summary>
		internal virtual double PosAdaptedToFormatLength(FormatDateTimeData startFormatData)
		{
			return AbsFormatMeanPosition;
		}

		/// <summary>
		/// Returns a stepped copy and leaves this object unchanged. In the reverse-direction mode
		/// the next format has the lower number.
		/// </summary>
		internal virtual FormatDateTimeData FollowingPos()
		{
			FormatDateTimeData data = new FormatDateTimeData(this);

			if (null != locPosAccess)
			{
				if (locPosAccess.TurnDirectionMode) // Mode sens retour
				{
					--data.formatNb;
				}
				else // Mode sens normal
				{
					++data.formatNb;
				}
			}
			else
			{
				throw new ReelDataException("Access protocol not initialized error!");
			}

			return data;
		}

		/// <summary>
		/// Steps opposite to FollowingPos.
		/// </summary>
		internal virtual FormatDateTimeData PreviousPos()
		{
			FormatDateTimeData data = new FormatDateTimeData(this);

			if (null != locPosAccess)
			{
				if (locPosAccess.TurnDirectionMode) // Mode sens retour
				{
					++data.formatNb;
				}
				else // Mode sens normal
				{
					--data.formatNb;
				}
			}
			else
			{
				throw new ReelDataException("Access protocol not initialized error!");
			}

			return data;
		}

		/// <summary>
		/// Outside the current format's span, it strips the cut correction, maps back to an
		/// internal position and finds the containing format. This sets formatNb, the offset and
		/// the flags. Inside the span, only the offset is corrected, and a true result from
		/// CorrectionPos throws.
		/// </summary>
		protected void MoveTo(double pos, bool largestFormatFlag, out double lengthPosOffset, out double lengthFrac)
		{
			if ((pos < AbsFormatStartPosition) || (pos > AbsFormatEndPosition))
			{
				double internalDist = pos;
				if (null != offsetsList)
				{
					internalDist = offsetsList.GetNormPos(pos);
				}

				if (null != locPosAccess)
				{
					locPosAccess.FormatNbFromPos(locPosAccess.InternalFromReelPosition(internalDist), largestFormatFlag, out formatNb, out lengthPosOffset);
					isLargestFormatFlagValid = true;
					isLargestFormatFlag = largestFormatFlag;
				}
				else
				{
					throw new ReelDataException("Access protocol not initialized error!");
				}
			}
			else
			{
				if (locPosAccess.CorrectionPos(AbsPosition, pos, out lengthPosOffset))
				{
					// Cette situation ne doit jamais arriver.
					throw new ReelDataException("Position out of format error!");
				}
			}

			// For example, an offset of 0.3 with a format length of 1.2 gives a fraction of 0.25.
			lengthFrac = lengthPosOffset / locPosAccess.FormatLength;
		}

		protected void MoveTo(FormatDateTimeData fData)
		{
			link(fData);
		}

		/// <summary>
		/// Takes the numerically lower format whatever the direction. The flag is cleared only when
		/// it was already valid.
		/// </summary>
		internal void MoveToPredecessorOf(FormatDateTimeData fData)
		{
			if (null != fData)
			{
				formatNb = fData.formatNb - 1;
				if (isLargestFormatFlagValid)
				{
					isLargestFormatFlag = false;
				}
			}
		}

		/// <summary>
		/// Falls back to the reel's last format when no data is given. The largest-format flag is
		/// always marked valid and true.
		/// </summary>
		internal void MoveToEnd(FormatDateTimeData fData)
		{
			if (null != fData)
			{
				formatNb = fData.formatNb;
			}
			else if (null != locPosAccess)
			{
				formatNb = locPosAccess.LastFormatOnReel;
			}
			else
			{
				throw new ReelDataException("No data and no locPosAccess. Cannot compute the last Format on the reel.");
			}

			isLargestFormatFlagValid = true;
			isLargestFormatFlag = true;
		}

		/// <summary>
		/// Hides the base link and copies date, time, flags and format number. The access and cut
		/// objects are shared, not duplicated.
		/// </summary>
		protected void link(FormatDateTimeData iniData)
		{
			if (null != iniData)
			{
				base.link(iniData);
				formatNb = iniData.formatNb;
				isLargestFormatFlagValid = iniData.isLargestFormatFlagValid;
				isLargestFormatFlag = iniData.isLargestFormatFlag;
				locPosAccess = iniData.locPosAccess;
				offsetsList = iniData.offsetsList;
			}
		}

		protected virtual void init()
		{
			locPosAccess = null;
			offsetsList = null;
			formatNb = 0;
			isLargestFormatFlagValid = false;
			isLargestFormatFlag = false;
		}

		internal virtual void AddToReportElem(ReportElement rElem)
		{
			throw new ReelDataException("Internal error!");
		}
	}
}
