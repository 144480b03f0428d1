using System;
using System.Collections.Generic;
using lanlador;
using SyraTro.Reel;
using SyraTro.Data.Query;
using static System.Math;
using SyraTro.Logging;

 namespace SyraTro.SrbDataAccess
{
    /// <summary>
    /// Provides the functionality to present the characterisation (SRB) data 
    /// to the defect details (@see SyraTro::SyraTroUi::Db::DefectDetailsController).
    /// </summary>
    /// <inheritdoc cref="ToolComp"/>
    partial class SrbInterface : lanlador.ToolComp 
    {
        /// <summary>
        /// Holds one defect span twice, once in defect positions and once in format positions, plus
        /// its relative x edges and its class name, so that ToSummarize can fold a second span of
        /// the same class into this one.
        /// </summary>
        class SrbDefectDetailArea
        {
            /// <summary>
            /// Defect-defined range along the reel; ToSummarize treats it as a closed interval, so
            /// equal end and start values count as overlapping.
            /// </summary>
            public double startPos;
            public double endPos;

            /// <summary>
            /// Format-defined range for the same span; ExtendToFormatStart and ExtendToFormatEnd
            /// copy these values over startPos and endPos.
            /// </summary>
            public double formatStartPos;
            public double formatEndPos;

            /// <summary>
            /// Relative x edges, in the same unit as xRelEps; two areas must match on both edges
            /// within that tolerance before any position range is looked at.
            /// </summary>
            public double xRelStart;
            public double xRelEnd;

            /// <summary>
            /// Compared with ==, which for strings is an ordinal, case-sensitive comparison, so
            /// "Spot" and "spot" never merge; two null names do count as equal.
            /// </summary>
            public string className;

            /// <summary>
            /// The comparison against this value is strict: edges 0.30 and 0.31 differ by 0.01 and
            /// do not merge, while 0.300 and 0.305 do (allowing for floating-point rounding).
            /// </summary>
            const double xRelEps = 0.01; // fraction of the format width

            /// <summary>
            /// Parameters arrive interleaved (start, formatStart, end, formatEnd), not in field
            /// order, so callers must pass the defect start before the format start; the x edges
            /// and name follow.
            /// </summary>
            public SrbDefectDetailArea( double start
                                      , double formatStart
                                      , double end
                                      , double formatEnd
                                      , double xStart
                                      , double xEnd
                                      , string name
                                      )
            {
                startPos = start;
                formatStartPos = formatStart;
                endPos = end;
                formatEndPos = formatEnd;
                xRelStart = xStart;
                xRelEnd = xEnd;
                className = name;
            }
            // set start and end of defects to redundant which "stick together" 
            // means have same name, virt. same x range and any of 
            // format defined start/ end and defect defined start/ end ovelap
            public bool ToSummarize(SrbDefectDetailArea secData)
            {
                // Two areas merge only when the class names are equal (ordinal string comparison)
                // and both x edges differ by less than xRelEps, and the defect ranges or the format
                // ranges overlap.
                if (this.className == secData.className)
                {
                    // Only the start edges are tested here; the end edge is tested together with
                    // the overlap in the condition below.
                    if (Abs(this.xRelStart - secData.xRelStart) < xRelEps)
                    {
                        // The overlap test uses closed intervals, so defect ranges [10,20] and
                        // [20,30] merge. Either range overlapping is enough; the other pair may
                        // lie far apart.
                        if (Abs(this.xRelEnd - secData.xRelEnd) < xRelEps
                            && ((this.startPos <= secData.endPos && secData.startPos <= this.endPos)
                                || (this.formatStartPos <= secData.formatEndPos && secData.formatStartPos <= this.formatEndPos)))
                        {
                                // Both ranges are widened to their union whichever one triggered
                                // the merge. Example: this defect [10,20], format [0,25]; other
                                // defect [15,30], format [40,60] gives defect [10,30] and format
                                // [0,60].
                                this.startPos = Min(this.startPos, secData.startPos);
                                this.formatStartPos = Min(this.formatStartPos, secData.formatStartPos);
                                this.endPos = Max(this.endPos, secData.endPos);
                                this.formatEndPos = Max(this.formatEndPos, secData.formatEndPos);
                                // The x edges are not averaged. They are overwritten with
                                // secData's values, so after a merge this area carries the edges
                                // of the last area folded into it, and later comparisons are
                                // measured from those.
                                this.xRelStart = secData.xRelStart;
                                this.xRelEnd = secData.xRelEnd;
                            // Only this instance is changed; secData keeps its own values and the
                            // caller decides what to do with it.
                            return true;
                        }
                    }
                }
                // Every non-merge path ends here, and this instance is left untouched.
                return false;
            }
            public void ExtendToFormatStart()
            {
                // Moves the defect start to the format start in either direction; there is no
                // check that it stays at or below endPos.
                this.startPos = this.formatStartPos;

            }
            public void ExtendToFormatEnd()
            {
                // Moves the defect end to the format end, the counterpart of ExtendToFormatStart,
                // also without an ordering check.
                this.endPos = this.formatEndPos;
            }
        }

        #region methods

        /// <summary>
        /// Fills row resDataIndex of resData for each field name listed in fields, taking values
        /// from a spectral colour measurement. Names that match no case are skipped without
        /// affecting the result. Returns false if any write or sub-record fails.
        /// </summary>
        bool initSpectralColorResponseData( Rcrddscr fields
                                          , SpectralColorMeasureData currColMeas
                                          , Format format
                                          , string key
                                          , Mrcrd resData
                                          , uint resDataIndex
                                          )
        {
            // Writes an entry trace line to standard output on every call, not to the log file.
            Write2Console(@"SrbInterface::initSpectralColorResponseData");
            // format is not checked here; it is handed straight to initSampleAreaRcd.
            if (currColMeas == null || fields == null || resData == null) return false;
            bool res = true;
            // Visits fields in descriptor order, so the write order into the row follows the
            // descriptor, not the order of the cases.
            for (uint j = 0; j < fields.size(); j += 1)
            {
                switch (fields.name(j))
                {
                    case ReelSrb.detId_str: // this field will be used to merge the requested data from at most five services (reel, icm. sis, rlm, spectral color)
                        {
                            // Because of `res && ...`, set is called only while res is still true;
                            // after the first failure, later fields in this row are not written,
                            // although the loop keeps running.
                            res = res && resData.set(resDataIndex, ReelSrb.detId_str, key) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.module_str:
                        {
                            // The module is written as its InspectionModules name. A value with no
                            // matching member is written as its number.
                            res = res && resData.set(resDataIndex, ReelSrb.module_str, currColMeas.Module().ToString()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.positionDetailRange_str:
                        {
                            // The pair is built as (AbsStartPosition, AbsEndPosition) in that
                            // order, without reordering or validation.
                            res = res && resData.set(resDataIndex, ReelSrb.positionDetailRange_str, new lanlador.Dpair(currColMeas.AbsStartPosition, currColMeas.AbsEndPosition)) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.status_str:
                        {
                            // The status is stored as its underlying integer, not as a name,
                            // unlike the module field.
                            res = res && resData.set(resDataIndex, ReelSrb.status_str, (int)currColMeas.Status()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.sampleArea_str:
                        {
                            // Builds the sample-area sub-record from the measurement, its module
                            // name and the format; a null record leaves the field unwritten and
                            // marks the row as failed.
                            Mrcrd targetMrcrd = initSampleAreaRcd(currColMeas, currColMeas.Module().ToString(), format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.sampleArea_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                // Failure is recorded even if every earlier field succeeded, and
                                // from here on the short-circuit skips the remaining writes.
                                res = false;
                            }
                            break;
                        }
                    case ReelSrb.colorDetail_str:
                        {
                            // The spectral colour detail record is built from the measurement
                            // alone; the SIS and RLM variants also pass the format.
                            Mrcrd targetMrcrd = initSpectralColorDetailMrcrd(currColMeas);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.colorDetail_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Same field mapping as the spectral colour variant, but for an ICM measurement; only the
        /// colorDetail case differs, using initIcmDetailMrcrd. Any change to the shared cases has
        /// to be made in all four methods.
        /// </summary>
        bool initIcmResponseData( Rcrddscr fields
                                , IcmMeasureData currColMeas
                                , Format format
                                , string key
                                , Mrcrd resData
                                , uint resDataIndex
                                )
        {
            Write2Console(@"SrbInterface::initIcmResponseData");
            // Null checks run before any write, so a false result here leaves the row unchanged.
            if (currColMeas == null || fields == null || resData == null) return false;
            bool res = true;
            for (uint j = 0; j < fields.size(); j += 1)
            {
                switch (fields.name(j))
                {
                    case ReelSrb.detId_str: // this field will be used to merge the requested data from at most five services (reel, icm. sis, rlm, spectral color)
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.detId_str, key) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.module_str:
                        {
                            // Called again in the sampleArea case, so Module() is evaluated once
                            // per matching field.
                            res = res && resData.set(resDataIndex, ReelSrb.module_str, currColMeas.Module().ToString()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.positionDetailRange_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.positionDetailRange_str, new lanlador.Dpair(currColMeas.AbsStartPosition, currColMeas.AbsEndPosition)) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.status_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.status_str, (int)currColMeas.Status()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.sampleArea_str:
                        {
                            // The sample-area record uses the same helper and arguments as in the
                            // other three methods.
                            Mrcrd targetMrcrd = initSampleAreaRcd(currColMeas, currColMeas.Module().ToString(), format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.sampleArea_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                    case ReelSrb.colorDetail_str:
                        {
                            // Like the spectral variant, the ICM detail record needs no format.
                            Mrcrd targetMrcrd = initIcmDetailMrcrd(currColMeas);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.colorDetail_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Same field mapping for a SIS measurement; its colorDetail case needs the format in
        /// addition to the measurement.
        /// </summary>
        bool initSisResponseData( Rcrddscr fields
                                , SisMeasureData currMeas
                                , Format format
                                , string key
                                , Mrcrd resData
                                , uint resDataIndex
                                )
        {
            Write2Console(@"SrbInterface::initSisResponseData");
            if (currMeas == null || fields == null || resData == null) return false;
            bool res = true;
            for (uint j = 0; j < fields.size(); j += 1)
            {
                switch (fields.name(j))
                {
                    case ReelSrb.detId_str: // this field will be used to merge the requested data from at most five services (reel, icm. sis, rlm, spectral color)
                        {
                            // key is written as given; it is the value that later identifies this
                            // row across services.
                            res = res && resData.set(resDataIndex, ReelSrb.detId_str, key) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.module_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.module_str, currMeas.Module().ToString()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.positionDetailRange_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.positionDetailRange_str, new lanlador.Dpair(currMeas.AbsStartPosition, currMeas.AbsEndPosition)) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.status_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.status_str, (int)currMeas.Status()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.sampleArea_str:
                        {
                            Mrcrd targetMrcrd = initSampleAreaRcd(currMeas, currMeas.Module().ToString(), format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.sampleArea_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                    case ReelSrb.colorDetail_str:
                        {
                            // Unlike the spectral and ICM variants, the SIS detail record depends
                            // on format, so a format that initSisDetailMrcrd cannot use fails this
                            // field.
                            Mrcrd targetMrcrd = initSisDetailMrcrd(currMeas, format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.colorDetail_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Same field mapping for an RLM measurement; as with SIS, the colorDetail case passes the
        /// format to its detail builder.
        /// </summary>
        bool initRlmResponseData( Rcrddscr fields
                                , RlmMeasureData currMeas
                                , Format format
                                , string key
                                , Mrcrd resData
                                , uint resDataIndex
                                )
        {
            Write2Console(@"SrbInterface::initRlmResponseData");
            if (currMeas == null || fields == null || resData == null) return false;
            bool res = true;
            for (uint j = 0; j < fields.size(); j += 1)
            {
                switch (fields.name(j))
                {
                    case ReelSrb.detId_str: // this field will be used to merge the requested data from at most five services (reel, icm. sis, rlm, spectral color)
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.detId_str, key) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.module_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.module_str, currMeas.Module().ToString()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.positionDetailRange_str:
                        {
                            // The range comes straight from the measurement's absolute positions,
                            // as in the other three methods.
                            res = res && resData.set(resDataIndex, ReelSrb.positionDetailRange_str, new lanlador.Dpair(currMeas.AbsStartPosition, currMeas.AbsEndPosition)) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.status_str:
                        {
                            res = res && resData.set(resDataIndex, ReelSrb.status_str, (int)currMeas.Status()) == (uint)SyraTroErrorCode.Success;
                            break;
                        }
                    case ReelSrb.sampleArea_str:
                        {
                            Mrcrd targetMrcrd = initSampleAreaRcd(currMeas, currMeas.Module().ToString(), format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.sampleArea_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                    case ReelSrb.colorDetail_str:
                        {
                            // A null detail record sets res to false, the same way as in the other
                            // three methods.
                            Mrcrd targetMrcrd = initRlmDetailMrcrd(currMeas, format);
                            if (targetMrcrd != null)
                            {
                                res = res && resData.set(resDataIndex, ReelSrb.colorDetail_str, targetMrcrd) == (uint)SyraTroErrorCode.Success;
                            }
                            else
                            {
                                res = false;
                            }
                            break;
                        }
                }
            }
            return res;
        }

        /// <summary>
        /// Prefixes text with the local time and writes one line to standard output.
        /// </summary>
        static void Write2Console(string text)
        {
            // DateTime.Now is local time, so the stamp follows the machine's time zone.
            DateTime currTime = System.DateTime.Now;
            // "MMM" gives the month abbreviation of the current culture, and "hh" gives the hour
            // on a 12-hour clock, 01 to 12, with no AM/PM designator; milliseconds are padded to
            // three digits, for example 7 ms prints as "007".
            Console.WriteLine(currTime.ToString("dd MMM yyyy - hh:mm:ss") +
             '.' +
             currTime.Millisecond.ToString("000") +
             " - " + text);
        }

        #region query_flag
        /// <summary>
        /// The members are numbered from 0 upward in declaration order, so watch is 0 and undef is
        /// 4. The other names are aliases: nothing awaited (None, NONE, QAUERYTYPE_NOQUERY, and
        /// OPEN and EVENT, which are handled only then), a watch list reply awaited
        /// (CurrReelWatchlist) and a current reel reply awaited (CURRENTREEL, CurrReelSample).
        /// </summary>
        enum RessourceQueryType { watch = 0, queryInitial, queryUser, queryQueue, undef,
            /// <summary>
            /// Because aliases share values, a switch over this enum cannot have separate cases for
            /// an alias and its target (duplicate case labels do not compile), and ToString on a
            /// shared value may print any of the names that carry it.
            /// </summary>
            None = undef, NONE = undef, QAUERYTYPE_NOQUERY = undef, CurrReelWatchlist = watch, OPEN = undef, EVENT = undef, CURRENTREEL = queryQueue, CurrReelSample = CURRENTREEL };
        #endregion query_flag


        #endregion methods

    } // class SrbInterface

    #region config
    /// <inheritdoc cref="SyraTro.Misc.ConfigurationBase"/>
    public class SrbInterfaceConfig : SyraTro.Misc.ConfigurationBase
    {
        /// <summary>
        /// Only forwards configDir to ConfigurationBase; SrbPorts stays null until
        /// GetConfigFromXElement runs.
        /// </summary>
        public SrbInterfaceConfig(string configDir) : base(configDir)
        {
        }
        /// <inheritdoc/>
        /// <summary>
        /// Name of the config file (e.g. SrbInterface.conf).
        /// </summary>
        public override string ConfigFile
        {
            // A fixed file name; it does not depend on the configuration directory.
            get { return "SrbInterface.conf"; }
        }

        /// <summary>
        /// A list of %Srb Interfaces addresses (e.g. ip addresses with port-number) according to kinds of responses.
        /// </summary>
        public Dictionary<string, string> SrbPorts { get; set; }

        /// <summary>
        /// Reads every Port child of the SrbPorts element, using the Type attribute as key and the
        /// element text as value; returns false and logs on any exception. The flag argument is not
        /// read.
        /// </summary>
        public override bool GetConfigFromXElement(System.Xml.Linq.XElement rootElement, bool flag)
        {
            // The loaded state is reset before parsing starts.
            base.isLoaded = EConfigLoaded.NotLoaded;
            try
            {
                // A new dictionary replaces any previous one on each call, so entries from an
                // earlier load are dropped.
                SrbPorts = new Dictionary<string, string>();
                // If the SrbPorts element is missing, Element returns null and the member access
                // throws NullReferenceException, which the catch turns into false; a Port without
                // a Type attribute fails the same way.
                foreach (System.Xml.Linq.XElement elem in rootElement.Element("SrbPorts").Elements("Port"))
                {
                    // Dictionary.Add throws ArgumentException on a repeated key, so two Port
                    // elements with Type "a" make the whole load fail.
                    SrbPorts.Add(elem.Attribute("Type").Value, elem.Value);
                }
            }
            catch (Exception ex)
            {
                // Logs to file at error level with the configuration directory and the full
                // exception text.
                SyraTro.Logging.Log.Save(SyraTro.Logging.Log.LogType.FILE, SyraTro.Logging.Log.LogLevel.ERROR, "SrbInterfaceConfig::GetConfigFromXElement",
                    string.Format("Cannot construct the SrbInterfaceConfig from the configuration director > {0} <, due reason:", ConfigDirectory), ex.ToString());
                // SrbPorts keeps whatever entries were added before the exception, so after a
                // failure it can be partly filled rather than empty.
                return false;
            }
            return true;
        }
 
        public override bool SaveConfigToFile(bool backUpConfig)
        {
            // Reports success without writing anything, whatever backUpConfig is.
            return true;
        }
    }

    #endregion config
}//namespace 
