/*
 * Reads one production section of a protocol into the inherited production fields and turns it
 * back into a report element. The constructor needs a timeProduction element and either reelLength
 * or both displacement endpoints with a value attribute; otherwise it throws. A missing endpoint
 * is derived from reelLength scaled by formatLen. The source element is kept so GetReportElem can
 * start from it, rewrite the displacement values from normalised coordinates and replace the
 * splice section with the splices' own report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
	[DataContract]
  [KnownType(typeof(XSplicesProtocol))]
  [KnownType(typeof(XTimeProtocol))]
  [KnownType(typeof(XTimeProtocolEntry))]
	internal class XProductionData : ProductionData
	{
		/// <summary>
		/// Kept as a data member so the source XML survives serialization; GetReportElem builds the
		/// report from it.
		/// </summary>
		[DataMember]
		XElement productionElement;  // so that the XElement is serialized

		public XProductionData(XElement productionRootElement, double formatLen)
        : base()
		{
			if (productionRootElement != null)
			{
				XAttribute opAt = productionRootElement.Attribute("operatorName");
				XAttribute machAt = productionRootElement.Attribute("machine");
				// Missing operatorName or machine attributes become empty strings.
				operatorName = (opAt!=null)? opAt.Value: "";
				machine = (machAt != null) ? machAt.Value : "";

				XElement reelStartEl = productionRootElement.Element("displacementReelStart");
				XElement reelEndEl = productionRootElement.Element("displacementReelEnd");
				XElement reelLengthEl = productionRootElement.Element("reelLength");
				XElement cutOffEl = productionRootElement.Element("cutOffLength");
				XElement timeProtEl = productionRootElement.Element("timeProduction");
				XElement splicesEl = productionRootElement.Element("spliceProduction");
				XElement timeIntrEl = productionRootElement.Element("productionInterrupts");

				if ((reelLengthEl != null) || ((reelStartEl != null) && (reelEndEl!=null) && (reelStartEl.Attribute("value") != null) && (reelEndEl.Attribute("value") != null)))
				{
					if (timeProtEl != null)
					{
						try
						{
							bool oneDigitDecimalsOnly;
							if (reelStartEl != null)
							{
								reelStart = ReadWriteVals.readDoubleValue(reelStartEl.Attribute("value").Value, out oneDigitDecimalsOnly);
							}
							if (reelEndEl != null)
							{
								reelEnd = ReadWriteVals.readDoubleValue(reelEndEl.Attribute("value").Value, out oneDigitDecimalsOnly);
							}
							if (reelLengthEl != null)
							{
								// reelLength is used only when an endpoint is missing; with both
								// endpoints present it is ignored. Example: reelLength 1200 with
								// formatLen 1000 gives 1.2, so a start of 0.5 yields an end of
								// 1.7, and with no endpoints start is 0 and end is 1.2.
								if ((reelStartEl == null) || (reelEndEl == null))
								{
									double reelLengthM = ReadWriteVals.readDoubleValue(reelLengthEl.Value, out oneDigitDecimalsOnly)/formatLen;
									if (reelStartEl != null)
									{
										reelEnd = reelStart + reelLengthM;
									}
									else if (reelEndEl != null)
									{
										reelStart = reelEnd - reelLengthM;
									}
									else
									{
										reelStart = 0.0;
										reelEnd = reelLengthM;
									}
								}
							}
							if (cutOffEl != null)
							{
								cutOff = ReadWriteVals.readDoubleValue(cutOffEl.Value, out oneDigitDecimalsOnly);
							}
						}
						catch (FormatException fe)
						{
							// Any unparsable number is reported as a format error of the whole
							// setup element, with the FormatException as inner exception.
							throw new XReelProtocolException("Wrong format of productionOrder protocol setup element '" + productionRootElement.Name.ToString() + "'", fe);
						}
						try
						{
							XTimeProtocolEntry xtimeProt = new XTimeProtocolEntry(timeProtEl, true, true, true);
							productionTimeData = xtimeProt;
						}
						catch (XReelProtocolException re)
						{
							// Time entry errors get the setup element name added to the
							// exception's Data before they are rethrown.
							re.Data.Add("Wrong format of productionOrder protocol setup element '" + productionRootElement.Name.ToString() + "'", "'timeProduction'");
							throw re;
						}
					}
					else
					{
						throw new XReelProtocolException("Wrong format of productionOrder protocol ('reelLength' or ('displacementReelStart' and 'displacementReelEnd') element missing in setup!)");
					}
				}
				else
				{
					throw new XReelProtocolException("Wrong format of productionOrder protocol ('reelLength' or ('displacementReelStart' and 'displacementReelEnd') element missing in setup!)");
				}

				if (splicesEl != null)
				{
					splices = new XSplicesProtocol(splicesEl);
				}

				if (timeIntrEl != null)
				{
					// Interrupts are set only when at least one interruptProtocol child exists; an
					// empty productionInterrupts element leaves the field unset.
					List<XElement> intruptEls = timeIntrEl.Elements("interruptProtocol").ToList<XElement>();
					if (intruptEls.Any())
					{
						XTimeProtocol xtimeProt = new XTimeProtocol(intruptEls, false, true, true);
						productionInterrupts = xtimeProt;
					}
				}
				productionElement = productionRootElement;
			}
		}

		// Only called for reel history
		internal override ReportElement GetReportElem(ReelProtocolPositionAccessData positionAccessData, CutPositions cutList)
		{
			ReportElement repEl = new ReportElement(productionElement);
			double reelStartCoord;
			double reelEndCoord;
			// Displacement values are rewritten from normalised coordinates computed from the
			// position access data and the cut list.
			CalcNormFormatData(positionAccessData, cutList, out reelStartCoord, out reelEndCoord);  // calcs normalised cooordinates
			// set formated positions

			if (repEl.Element("displacementReelStart") == null)
			{
				repEl.Add(new XElement("displacementReelStart"));
			}
			repEl.Element("displacementReelStart").SetAttributeValue("value", ReadWriteCoords.coordsStringFromVal(reelStartCoord, true));
			if (repEl.Element("displacementReelEnd") == null)
			{
				repEl.Add(new XElement("displacementReelEnd"));
			}
			repEl.Element("displacementReelEnd").SetAttributeValue("value", ReadWriteCoords.coordsStringFromVal(reelEndCoord, false));
			// make 'reelLength' an implicit element (calculate it from the reelStart- and reelEnd-Element 
			if (repEl.Element("reelLength") != null)
			{
				// reelLength is dropped, so the report's length is implied by its start and end.
				repEl.Element("reelLength").Remove();
			}

			// accessable element (XElement) in 'SplicesData' becomes the new one,
			if (repEl.Element("spliceProduction") != null)
			{
				ReportElement spliceRepEl = splices.GetReportElem();
				if (spliceRepEl != null)
				{
					// The new splice report is inserted after the old element, and the first
					// element of that name, the old one, is removed, so the report keeps the
					// original position; when there are no splices the section is removed.
					repEl.Element("spliceProduction").AddAfterSelf(spliceRepEl);
					(repEl.Elements("spliceProduction")).First<XElement>().Remove();
				}
				else
				{
					repEl.Element("spliceProduction").Remove();
				}
			}

			return repEl;
		}

	}
}
