/*
 * Fills one row of a field-described response record, either for a defect group or for a barcode
 * measurement. Both builders walk the field descriptor by name and write the matching value into
 * resData at resDataIndex. They ignore names they do not handle and stop at the first write that
 * does not return SUCCESS. For defect groups, neighbouring defects are merged into detail areas,
 * and one defect is picked for a detail image whose window is expressed relative to the group's
 * extent. Barcode measurements get a single area from initSampleAreaRcd and a detail record from
 * initBarcodeDetailMrcrd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraTro;
using SyraTro.Reel;
using SyraTro.Data.Query;

using lanlador;
using SyraTro.Logging;

namespace SyraTro.SrbDataAccess
{
    partial class SrbInterface : ToolComp
    {
        /// <summary>
        /// Returns false as soon as any write to resData or to the nested detail records fails, or
        /// when the detail record cannot be built; otherwise it returns true.
        /// </summary>
        bool initM100ResponseData(lanlador.Rcrddscr fields, DefectGroupData currGroup, InspectionDefectClassDefinition defClassDefinition, Format format, string key, string detailQuery, lanlador.Mrcrd resData, uint resDataIndex)
        {
            Write2Console("initM100ResponseData");

            bool bRet = true;

            // Both the defectDetails and detailImage branches index into this list, so they rely
            // on its order.
            List<DefectData> defects = currGroup.DefectsList();

            uint fIndex = 0;
            while (fIndex < fields.size())
            {
                // Field names with no case here fall through the switch and leave the row's value
                // untouched.
                switch (fields.name(fIndex))
                {
                    case "gkey":
                        // The && short-circuits, so once bRet is false no further set calls run;
                        // the check after the switch then ends the loop.
                        bRet = bRet && resData.set(resDataIndex, "gkey", key) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "module":
                        bRet = bRet && resData.set(resDataIndex, "module", ((InspectionModules)UTool.ENUM_DEFAULT).ToString()) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "groupOn":
                        bRet = bRet && resData.set(resDataIndex, "groupOn", new lanlador.Dpair(currGroup.AbsStart(), currGroup.AbsEnd())) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "status":
                        // Stores a boolean that is true only when the group status is STACKED, not
                        // the status value itself.
                        bRet = bRet && resData.set(resDataIndex, "status", (int)currGroup.Status() == (int)GroupingReturnStatus.STACKED) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;

                        Write2Console("status:" + ((int)currGroup.Status() == (int)GroupingReturnStatus.STACKED).ToString());

                        break;

                    case "defectDetails":
                        // Without a format or with no defects, the field is left unset and the
                        // call still counts as successful.
                        if (format != null && defects != null && defects.FirstOrDefault() != null)
                        {
                            var areas = new List<SrbDefectDetailArea>();
                            var currDefect = defects.First();

                            // X extents are kept as fractions of the format width here and scaled
                            // back by format.Width when they are written at the xRange step.
                            SectionXExtend xExtends = currDefect.SectionX_UpperLeftOrigin();
                            var area = new SrbDefectDetailArea(currDefect.AbsStartPosition, currDefect.AbsFormatStartPosition,
                                                               currDefect.AbsEndPosition, currDefect.AbsFormatEndPosition,
                                                               xExtends.Left / format.Width, xExtends.Right / format.Width,
                                                               currDefect.ClassInfo.ClassName);

                            // The first defect is visited again here, so it is compared against
                            // the area that was built from itself.
                            foreach (DefectData defect in defects)
                            {
                                xExtends = defect.SectionX_UpperLeftOrigin();
                                var defectArea = new SrbDefectDetailArea(defect.AbsStartPosition, defect.AbsFormatStartPosition,
                                                               defect.AbsEndPosition, defect.AbsFormatEndPosition,
                                                               xExtends.Left / format.Width, xExtends.Right / format.Width,
                                                               defect.ClassInfo.ClassName);

                                // When a defect cannot be merged into the open area, that area is
                                // closed to the end of its format, stored, and replaced by the
                                // defect's own area.
                                if (!area.ToSummarize(defectArea))
                                {
                                    area.ExtendToFormatEnd();

                                    areas.Add(area);
                                    area = defectArea;
                                }
                            }

                            // Only when earlier areas were closed is the final open area stretched
                            // back to its format start; a single merged area keeps its own start.
                            if (areas.Any()) area.ExtendToFormatStart();
                            areas.Add(area);

                            var fSRcd = new lanlador.Rcrddscr("defectDetailRcd");
                            // Sizes the nested record to one row per area, and the loop below
                            // fills rows in area order.
                            var detailsRed = new lanlador.Mrcrd(fSRcd, (uint)areas.Count);
                            for (uint i = 0; i < (uint)areas.Count; i += 1)
                            {
                                bRet = bRet && detailsRed.set(i, "className", areas[(int)i].className) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                                bRet = bRet && detailsRed.set(i, "startEnd", new lanlador.Dpair(areas[(int)i].startPos, areas[(int)i].endPos)) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                                bRet = bRet && detailsRed.set(i, "xRange", new lanlador.Dpair(areas[(int)i].xRelStart * format.Width, areas[(int)i].xRelEnd * format.Width)) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                            }

                            bRet = bRet && resData.set(resDataIndex, "defectDetails", detailsRed) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        }
                        else
                        {
                            // Reached only while bRet is still true, because the loop breaks on
                            // the first failure, so this keeps the success state.
                            bRet = true;
                        }
                        break;

                    case "detailImage":
                        // A value of -1 means no defect was chosen; that happens with no defects,
                        // or when the query is neither empty, "ALL", nor contains 'P'.
                        int detail = -1;
                        double beginPosAbs = UTool.DBL_DEFAULT;
                        double endPosAbs = UTool.DBL_DEFAULT;
                        bool detailWithoutImage = false;
                        if (defects != null && defects.Count > 0)
                        {
                            beginPosAbs = currGroup.AbsStart();
                            endPosAbs = currGroup.AbsEnd();
                            // An empty or "ALL" query picks the defect by maximum magnitude, and a
                            // query containing 'P' picks it by position within the group bounds.
                            if (detailQuery == "" || detailQuery == "ALL")
                            {
                                detail = DetermineMaxMagDetail(defects, out detailWithoutImage);
                            }
                            else if (detailQuery.Contains('P'))
                            {
                                detail = DeterminePosDetail(detailQuery, defects, beginPosAbs, endPosAbs, out detailWithoutImage);
                            }
                        }

                        lanlador.Mrcrd resDetail = null;

                        // Builds an image window around the chosen defect. Each edge is the
                        // midpoint to the nearest neighbour that has image info, or to the
                        // immediate neighbour when detailWithoutImage is set. Without such a
                        // neighbour, the edge falls back to the group start or end.
                        if (detail >= 0)
                        {
                            var defPos = defects[detail].AbsPosition;

                            var beginDistance = beginPosAbs;
                            if (detail > 0)
                            {
                                var prevDetail = detail - 1;
                                // Skips earlier defects without ImageInfo; if it runs past index
                                // 0, beginDistance stays at the group start.
                                while (prevDetail >= 0 && !detailWithoutImage && defects[prevDetail].ImageInfo == null)
                                {
                                    prevDetail -= 1;
                                }

                                if (prevDetail >= 0)
                                {
                                    beginDistance = (defPos + defects[prevDetail].AbsPosition) / 2;
                                }
                            }

                            var endDistance = endPosAbs;
                            if (detail < defects.Count - 1)
                            {
                                var postDetail = detail + 1;
                                // Mirrors the backward search, so if no later defect has an image,
                                // endDistance stays at the group end.
                                while (postDetail <= defects.Count - 1 && !detailWithoutImage && defects[postDetail].ImageInfo == null)
                                {
                                    postDetail += 1;
                                }

                                if (postDetail <= defects.Count - 1)
                                {
                                    endDistance = (defPos + defects[postDetail].AbsPosition) / 2.0;
                                }
                            }

                            double startPos = 0.0;
                            double defRel = 0.5;
                            double endPos = 1.0;

                            // Converts the window to fractions of the group length. For example,
                            // group 100..200 with the defect at 150, an imaged neighbour at 120
                            // and one at 190 gives beginDistance 135 and endDistance 170. That
                            // yields startPos 0.35, defRel 0.5 and endPos 0.7.
                            if (defPos >= beginPosAbs && defPos <= endPosAbs && beginDistance >= beginPosAbs && endDistance <= endPosAbs)
                            {
                                // convolute relative group on relative defect position to start/end-postions

                                startPos = (beginDistance - beginPosAbs) / (endPosAbs - beginPosAbs);
                                defRel = (defPos - beginPosAbs) / (endPosAbs - beginPosAbs);
                                endPos = (endDistance - beginPosAbs) / (endPosAbs - beginPosAbs);

                                resDetail = initM100DetailMrcrd(detailQuery, detail.ToString(), defects[detail], defClassDefinition, format,
                                                                    startPos, defRel, endPos);
                            }
                            else
                            {
                                // A defect or window lying outside the group is logged, and an
                                // empty detail record is built instead of failing the row.
                                Log.Save(Log.LogType.TOOL, Log.LogLevel.ERROR, this, "initM100DetailImage()", "unable to compute position, group " + key +
                                         ", group-start: " + beginPosAbs + ", group-end: " + endPosAbs +
                                         ", defect-pos-index: " + detail + ", defect-pos: " + defPos +
                                         ", defect-pos-begin-distance: " + beginDistance + ", defect-pos-end-distance: " + endDistance);

                                resDetail = initM100DetailMrcrd(detailQuery, "", null, null, null,
                                                                    UTool.DBL_DEFAULT, UTool.DBL_DEFAULT, UTool.DBL_DEFAULT);
                            }
                        }
                        else
                        {
                            // With no chosen defect, an empty detail record is built from default
                            // values so the field is still written.
                            resDetail = initM100DetailMrcrd(detailQuery, "", null, null, null,
                                                                UTool.DBL_DEFAULT, UTool.DBL_DEFAULT, UTool.DBL_DEFAULT);
                        }

                        // Only a null detail record fails the row; an empty one built from default
                        // values is still stored.
                        if (resDetail != null)
                        {
                            bRet = bRet && resData.set(resDataIndex, "detailImage", resDetail) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        }
                        else
                        {
                            bRet = false;
                        }
                        break;
                }

                // Stops at the first failed field, so later fields of this row stay unwritten.
                if (!bRet) break;

                fIndex += 1;
            }

            return bRet;
        }

        /// <summary>
        /// Builds a one-row "defectDetailRcd" record for a measurement. It returns null when the
        /// format is missing, the format width is not positive, or any write fails.
        /// </summary>
        lanlador.Mrcrd initSampleAreaRcd(MeasureData currMeas, string className, Format format)
        {
            Write2Console("initSampleAreaRcd");

            if (format != null && format.Width > 0.0)
            {
                bool bRet = true;

                var fSRcd = new lanlador.Rcrddscr("defectDetailRcd");
                var detailRed = new lanlador.Mrcrd(fSRcd, 1);

                bRet = bRet && detailRed.set(0, "className", className) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;

                bRet = bRet && detailRed.set(0, "startEnd", new lanlador.Dpair(currMeas.AbsStartPosition, currMeas.AbsEndPosition)) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;

                var xRange = currMeas.SectionX_UpperLeftOrigin();
                // Unlike the defect-group path, the x extents are written as returned, without
                // dividing by or multiplying with the format width.
                bRet = bRet && detailRed.set(0, "xRange", new lanlador.Dpair(xRange.Left, xRange.Right)) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;

                if (bRet)
                {
                    return detailRed;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills a row the same way as initM100ResponseData but from one barcode measurement, and
        /// returns false right away when the measurement, the field list or the target record is
        /// null.
        /// </summary>
        bool initBcResponseData(lanlador.Rcrddscr fields, BarcodeMeasureData currMeas, Format format, string key, lanlador.Mrcrd resData, uint resDataIndex)
        {
            Write2Console("initBcResponseData");

            if (currMeas == null || fields == null || resData == null)
            {
                return false;
            }

            bool bRet = true;

            uint fIndex = 0;
            while (fIndex < fields.size())
            {
                switch (fields.name(fIndex))
                {
                    case "gkey":
                        bRet = bRet && resData.set(resDataIndex, "gkey", key) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "module":
                        bRet = bRet && resData.set(resDataIndex, "module", ((InspectionModules)UTool.ENUM_DEFAULT).ToString()) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "groupOn":
                        bRet = bRet && resData.set(resDataIndex, "groupOn", new lanlador.Dpair(currMeas.AbsStartPosition, currMeas.AbsEndPosition)) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "status":
                        // Writes the numeric status value, whereas the defect-group path writes
                        // only a STACKED flag.
                        bRet = bRet && resData.set(resDataIndex, "status", (int)currMeas.Status()) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        break;

                    case "defectDetails":
                        // Labels the single area with the BARCODE_READER module name rather than a
                        // defect class name.
                        var detailRed = initSampleAreaRcd(currMeas, InspectionModules.BARCODE_READER.ToString(), format);
                        if (detailRed != null)
                        {
                            bRet = bRet && resData.set(resDataIndex, "defectDetails", detailRed) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        }
                        else
                        {
                            // A missing area record fails the barcode row, whereas a missing
                            // format in the defect-group path only leaves the field unset.
                            bRet = false;
                        }
                        break;

                    case "detailImage":
                        // A null barcode detail record fails the row, just as a null detail record
                        // does in the defect-group path.
                        var resDetail = initBarcodeDetailMrcrd(currMeas);
                        if (resDetail != null)
                        {
                            bRet = bRet && resData.set(resDataIndex, "detailImage", resDetail) == (lanlador.TOOL)LANLADOR_Error.SUCCESS;
                        }
                        else
                        {
                            bRet = false;
                        }
                        break;
                }

                if (!bRet) break;

                fIndex += 1;
            }

            return bRet;
        }
    }
}
