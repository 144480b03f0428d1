/*
 * Holds one barcode measurement's grading values, which are read in through the data contract and
 * exposed by read-only accessors. After loading, CompleteAndCalcAbsPosition attaches the measure
 * to its barcode position. That call looks the position up by PosId, completes the inherited
 * section data and absolute position from it, and takes over the position's reference data. It
 * then sets isError by comparing the overall result with the error threshold for the measure's
 * format and checking err. BcType works only after that call has succeeded, because refData is
 * assigned nowhere else.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel
{
    [DataContract]
    public class BarcodeMeasureData : MeasureData
    {
		[DataMember]
        protected string hri;
		[DataMember]
        protected int rmin = 0;
		[DataMember]
        protected int sc = 0;
		[DataMember]
        protected int ecmin = 0;
		[DataMember]
        protected int mod = 0;
		[DataMember]
        protected int def = 0;
		[DataMember]
        protected int v = 0;
		[DataMember]
        protected int d = 0;
		[DataMember]
        protected double overallD = 0;
		[DataMember]
        protected bool overallDIsValid = false;
		[DataMember]
        protected int overall = 0;
		[DataMember]
        protected string overall_class;
		[DataMember]
        protected int overall_class_num;
		[DataMember]
        protected int axnonuni = 0;
		[DataMember]
        protected int sizeinconst = 0;
		[DataMember]
        protected int err = 0;
		[DataMember]
        private BarcodeReferenceData refData;

        public BarcodeMeasureData()
            : base()
        {
        }

        public string Hri()
        {
            return hri;
        }
        public int Rmin()
        {
            return rmin;
        }
        public int Sc()
        {
            return sc;
        }
        public int Ecmin()
        {
            return ecmin;
        }
        public int Mod()
        {
            return mod;
        }
        public int Def()
        {
            return def;
        }
        public int V()
        {
            return v;
        }
        public int D()
        {
            return d;
        }
        /// <summary>
        /// Returns the fractional overall value only when overallDIsValid is set; otherwise it
        /// falls back to the integer overall, so an overall of 3 yields 3.0.
        /// </summary>
        public double OverallD()
        {
            if (overallDIsValid)
	        {
                return overallD;
            }
            else
            {
                return (double)overall;
            }
        }
        public int Overall()
        {
            return overall;
        }
        public string Overall_class()
        {
            return overall_class;
        }
        public int Overall_class_num()
        {
            return overall_class_num;
        }
        public int Axnonuni()
        {
            return axnonuni;
        }
        public int Sizeinconst()
        {
            return sizeinconst;
        }
        public int Err()
        {
            return err;
        }

        /// <summary>
        /// Reads through refData, which stays unset until CompleteAndCalcAbsPosition has found this
        /// measure's position.
        /// </summary>
        public string BcType()
        {
            return refData.BcType();
        }

        /// <summary>
        /// Returns true when positions contains this measure's PosId. For a null dictionary or an
        /// unknown id it logs an error and returns false, and the caller then drops the measure.
        /// </summary>
        internal bool CompleteAndCalcAbsPosition(Dictionary<string, BarcodePositionData> positions, BarcodeParameterListData paramList, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
	    {
        	if (positions != null)
		    {
        		if (positions.ContainsKey(PosId()))
			    {
                    BarcodePositionData codePos = positions[PosId()];
				    // Fills the inherited section data and absolute position from the matched
				    // position before its reference data is taken over.
				    CompleteSectionDataAndCalcAbsPosition(codePos, posAccess, cutPosList);

                    refData = codePos.RefData();

                    // With no parameter list, isError keeps whatever value it already had.
                    if (paramList != null)
                    {
                        // Uses overallD when it is valid and the integer overall otherwise. At or
                        // below the threshold, the measure is an error only when err is 0; above
                        // it, only when err is nonzero. For example, with a threshold of 2.0, an
                        // overallD of 1.5 and err 0 give isError true, while 3.0 and err 0 give
                        // false.
                        if ((overallDIsValid && (overallD <= paramList.ErrorThres(FormatNb))) || (!overallDIsValid && (overall <= paramList.ErrorThres(FormatNb))))
                        {
                            isError = (err == 0);
                        }
                        else
                        {
                            isError = (err != 0);
                        }
                    }
                    return true;
			    }
		    }

            WriteProtocolLogs.WriteErrorMessage("Barcode Measures: position Id " + PosId() + " not found");
		    return false;
	    }

        internal virtual ReportElement GetReportElem()
	    {
            throw new ReelDataException("BarcodeMeasureData.GetReportElem: Not Implemented Yet.");
	    }
    };
}
