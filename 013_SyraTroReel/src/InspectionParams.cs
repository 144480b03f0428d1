using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// The inspection parameter ranges along a reel: the active ranges of the status protocol,
    /// each cut into the pieces over which the same mask geometries with the same sensitivity
    /// values apply.
    /// </summary>
    [CollectionDataContract(Name = "InspectionParamGeometriesRanges")]
    public class InspectionParamGeometriesRanges : List<InspectionParamGeometries>
    {
        public InspectionParamGeometriesRanges() : base() { }

        internal InspectionParamGeometriesRanges(InspectionParamGeometriesRanges src)
            : base((IEnumerable<InspectionParamGeometries>)src ?? new InspectionParamGeometries[0]) { }
    }

    /// <summary>
    /// Builds the parameter ranges from the sensitivity sets, the masks and the status protocol
    /// of one inspection protocol.
    /// </summary>
    public class InspectionParams
    {
        /// <summary>What changed in a parameter range as a whole.</summary>
        public enum RangeDataChange { NOCHANGE, ADD, APPLY, DELETE }

        /// <summary>
        /// What changed for one geometry. The mask and sensitivity readers record their changes
        /// under their own names, which stand for the summary names.
        /// </summary>
        public enum ParamGeometryChange
        {
            ADD, DELETE, CHANGEGEOM, CHANGEPARAMS, CHANGEPARARSNEW, CHANGEZORDER,
            Inserted = ADD, InsertedAtVeryBeginning = ADD, ChangedGeom = CHANGEGEOM, ChangedOrder = CHANGEZORDER,
            NoInspectionFlagChanged = CHANGEPARAMS, SensSettingAssignmentChanged = CHANGEPARAMS,
            start = CHANGEPARAMS, reset = CHANGEPARARSNEW,
            Size = CHANGEGEOM, Start = CHANGEGEOM, End = CHANGEGEOM, ParamValue = CHANGEPARAMS, OneParamValue = CHANGEPARAMS,
            ParamValueCategory = CHANGEPARARSNEW, ParamValueSetId = CHANGEPARARSNEW, OneParamValueNotOverriden = CHANGEPARARSNEW
        }

        private readonly InspectionParamGeometriesRanges allParams = new InspectionParamGeometriesRanges();

        internal InspectionParams(InspectionSensitivitySets sensitivitySets, InspectionMasks masks, HundredProcInspectionStatusProtocol statusProtocol)
        {
            List<ActiveRange> activeRanges = (statusProtocol != null) ? statusProtocol.GetActiveRanges() : null;
            if (activeRanges == null || masks == null)
                return;
            List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>> geometries = GetGeometryRanges(sensitivitySets, masks);
            InspectionImageMaskDisplayData imgMasks = masks.ImgMasksDisplay;
            foreach (ActiveRange active in activeRanges)
            {
                // Cut the active range at every start and end of a geometry range within it.
                var pieces = new List<KeyValuePair<RangeFormatDateTimePos, List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>>>();
                pieces.Add(Piece(active, null, null));
                foreach (var geom in geometries)
                {
                    var newPieces = new List<KeyValuePair<RangeFormatDateTimePos, List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>>>();
                    foreach (var piece in pieces)
                    {
                        RangeFormatDateTimePos inter = piece.Key.Intersect(geom.Key);
                        RangeFormatDateTimePos before, after;
                        if (inter == null || !inter.IsValid())
                        {
                            newPieces.Add(piece);
                            continue;
                        }
                        piece.Key.DifferenceTo(inter, out before, out after);
                        if (before != null)
                            newPieces.Add(Piece(before, piece.Value, null));
                        newPieces.Add(Piece(inter, piece.Value, geom));
                        if (after != null)
                            newPieces.Add(Piece(after, piece.Value, null));
                    }
                    pieces = newPieces;
                }
                bool first = true;
                foreach (var piece in pieces.OrderBy(p => p.Key.StartAbsPosition))
                {
                    List<InspectionParamGeometryWithChanges> geomsInPiece = new List<InspectionParamGeometryWithChanges>();
                    foreach (var geom in piece.Value)
                    {
                        // The changes of a geometry range hold where it begins only.
                        if (Math.Abs(geom.Key.StartAbsPosition - piece.Key.StartAbsPosition) < ReadWriteCoords.LargeFailEpsVal)
                            geomsInPiece.Add(geom.Value);
                        else
                            geomsInPiece.Add(new InspectionParamGeometryWithChanges(geom.Value.ParamGeometry, null, null));
                    }
                    allParams.Add(new InspectionParamGeometries(geomsInPiece, piece.Key, active.RefImgId,
                        first && active.IsNewRefId, imgMasks, Summary(geomsInPiece)));
                    first = false;
                }
            }
        }

        public InspectionParamGeometriesRanges AllParams
        {
            get { return allParams; }
        }

        private static KeyValuePair<RangeFormatDateTimePos, List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>> Piece(
            RangeFormatDateTimePos range, List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>> geoms,
            KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>? added)
        {
            var list = (geoms != null) ? new List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>(geoms)
                                       : new List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>();
            if (added.HasValue)
                list.Add(added.Value);
            return new KeyValuePair<RangeFormatDateTimePos, List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>>(new RangeFormatDateTimePos(range), list);
        }

        /// <summary>
        /// Every mask property with, per range of its sensitivity set, the values valid there. A
        /// no-inspection property without values covers its whole range.
        /// </summary>
        private static List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>> GetGeometryRanges(
            InspectionSensitivitySets sensitivitySets, InspectionMasks masks)
        {
            var result = new List<KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>>();
            Dictionary<string, InspectionMaskData> allMasks = masks.GetMasks();
            if (allMasks == null)
                return result;
            foreach (KeyValuePair<string, InspectionMaskData> mask in allMasks)
            {
                List<InspectionMaskProperties> props = mask.Value.GetAllProperties();
                if (props == null)
                    continue;
                foreach (InspectionMaskProperties prop in props)
                {
                    InspectionSensSet sensSet = (sensitivitySets != null && prop.SensSetId != null) ? sensitivitySets.GetSensSet(prop.SensSetId) : null;
                    bool nameToTranslate = false;
                    string setName = (sensSet != null) ? sensSet.GetName(out nameToTranslate) : null;
                    bool standardSet = (sensSet != null) && sensSet.IsStandard;
                    InspectionParameterValidList validList = new InspectionParameterValidList(prop, prop.PropertyChanges,
                        (sensSet != null) ? sensSet.SensitivityParams : null);
                    foreach (InspectionParameterValidRange valid in validList.ParamValidList)
                    {
                        InspectionParamGeometryDataSet dataSet = new InspectionParamGeometryDataSet(mask.Key, mask.Value.GeometryType,
                            mask.Value.IsStandard, new InspectionGeometryData(prop), prop.ZOrder, prop.IsNoInspect, prop.SensSetId,
                            setName, nameToTranslate, standardSet, valid.Values);
                        result.Add(new KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>(valid,
                            new InspectionParamGeometryWithChanges(dataSet, valid.Change, valid.ChangingValClass)));
                    }
                    if (!validList.ParamValidList.Any() && prop.IsNoInspect)
                    {
                        InspectionParamGeometryDataSet dataSet = new InspectionParamGeometryDataSet(mask.Key, mask.Value.GeometryType,
                            mask.Value.IsStandard, new InspectionGeometryData(prop), prop.ZOrder, true, prop.SensSetId,
                            setName, nameToTranslate, standardSet, null);
                        result.Add(new KeyValuePair<RangeFormatDateTimePos, InspectionParamGeometryWithChanges>(prop,
                            new InspectionParamGeometryWithChanges(dataSet, prop.PropertyChanges, null)));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// No change when no geometry changed; the one kind of change when all changed geometries
        /// agree; else APPLY.
        /// </summary>
        private static RangeDataChange Summary(List<InspectionParamGeometryWithChanges> geoms)
        {
            List<RangeDataChange> changes = geoms.Select(g => g.GetChangeSummary()).Where(c => c != RangeDataChange.NOCHANGE).Distinct().ToList();
            if (changes.Count == 0)
                return RangeDataChange.NOCHANGE;
            return (changes.Count == 1) ? changes[0] : RangeDataChange.APPLY;
        }
    }
}
