using System;
using System.Collections.Generic;
using System.Linq;
using SyraTro.Data.Query;
using SyraTro.Reel;

namespace SyraTro.Placement
{
    /// <summary>
    /// What the place decision made of a defect position.
    /// </summary>
    public enum PlaceDecision
    {
        Handle,
        Skip,
        Ignore
    }

    /// <summary>
    /// The defect position that was last handed to the winder, kept so that the end of an extended
    /// area can be placed once its start has been handled.
    /// </summary>
    internal class DefectPlaceProp
    {
        public DefectPlaceProp(bool isExtended, PlaceDecision placeStatus, double posEnd, int posEndAreaNb)
        {
            IsExtended = isExtended;
            PlaceStatus = placeStatus;
            PosEnd = posEnd;
            PosEndAreaNb = posEndAreaNb;
        }

        public bool IsExtended { get; }
        public PlaceDecision PlaceStatus { get; }
        public double PosEnd { get; }
        public int PosEndAreaNb { get; }
    }

    /// <summary>
    /// The stop positions of a reel, in reel order, built from the reel's defects and waste areas,
    /// with the current position of the winder along them. Each stop position is one area: its
    /// number (PosAreaNb) is its index in the list, so positions and area numbers grow together.
    /// </summary>
    internal class NextDefectsList
    {
        private readonly ReelData.PosInFormatMode placeStartInFormat;
        private readonly bool adaptPlaceEnd;
        private readonly bool visMacu;
        private readonly bool noVisDefects;
        private readonly bool skipsAsDefects;
        private readonly MacuHandlingMode macuHandling;
        private readonly DefectHandlingMode defectHandling;

        private ProtocolInterface protocol;
        private List<string> laneIds = new List<string>();
        private List<NextDefectInfo> positions = new List<NextDefectInfo>();
        private List<List<DefectGroupInfo>> handled = new List<List<DefectGroupInfo>>();
        private int currIdx;
        private double tolerance;

        public NextDefectsList(ushort nbConfigParams, ReelData.PosInFormatMode startInFormat, bool adaptEnd,
            bool visMacuAlways, bool visDefectsAlways, bool noVisForDefects, bool handleSkipsAsDefects, bool visSkips,
            MacuHandlingMode macuMode, DefectHandlingMode defectMode, CutAreaHandlingMode cutAreaMode,
            ReelData.PosInFormatMode startHandleInFormat, bool adaptEndHandle)
        {
            placeStartInFormat = startInFormat;
            adaptPlaceEnd = adaptEnd;
            visMacu = visMacuAlways;
            noVisDefects = noVisForDefects;
            skipsAsDefects = handleSkipsAsDefects;
            macuHandling = macuMode;
            defectHandling = defectMode;
        }

        internal ProtocolInterface Protocol
        {
            get { return protocol; }
        }

        /// <summary>
        /// Reads the reel's defects and waste areas and groups them into stop positions: entries
        /// closer than the tolerance share one stop, a stop longer than the tolerance is extended.
        /// </summary>
        public void InitFromReelData(DataQuery dataserver, uint[] areaDivisors, uint nbUsesYStop, double toleranceDist,
            double wasteStopMinLen, out double adaptOffset, out uint nbMarksPerFormat)
        {
            tolerance = toleranceDist;
            // Skipped lanes stay out of the list unless skips are handled like defects.
            protocol = new ProtocolInterface(dataserver, placeStartInFormat, adaptPlaceEnd, !skipsAsDefects,
                visMacu || macuHandling == MacuHandlingMode.HandleAsDefect,
                defectHandling != DefectHandlingMode.Ignore || !noVisDefects,
                defectHandling == DefectHandlingMode.HandleCutArea);
            if (areaDivisors != null && areaDivisors.Length == 2 && areaDivisors[0] > 0 && areaDivisors[1] > 0)
                protocol.AddPlaceAreaDef(areaDivisors[0], areaDivisors[1]);
            else if (nbUsesYStop > 1)
                protocol.AddPlaceAreaDef(nbUsesYStop);

            Dictionary<string, LaneDefData> lanes = dataserver.GetLanes();
            laneIds = lanes != null ? lanes.Keys.ToList() : new List<string>();
            positions = new List<NextDefectInfo>();
            handled = new List<List<DefectGroupInfo>>();
            currIdx = 0;

            for (List<DefectTypePos> area = protocol.GetNextArea(wasteStopMinLen, tolerance); area.Any();
                 area = protocol.GetNextArea(wasteStopMinLen, tolerance))
            {
                var ids = new Dictionary<string, bool>();
                foreach (DefectTypePos entry in area)
                    ids[entry.Id] = entry.IsMacu;
                List<DefectVisInfo> vis;
                List<DefectGroupInfo> groups = protocol.GetAffDefects(ids, out vis);
                if (groups == null || !groups.Any())
                    continue;

                double start = area.Min(e => e.StartPos);
                double end = area.Max(e => e.EndPos);
                int nb = positions.Count;
                NextDefectInfo info = end - start > tolerance
                    ? new NextDefectInfo(start, end, nb, nb, nb)
                    : new NextDefectInfo(nb, start, nb);
                info.AddAffDefects(groups);
                info.AddDefVisInfo(vis);
                positions.Add(info);
            }

            adaptOffset = protocol.GetDistToFirstValidPos();
            nbMarksPerFormat = protocol.NbUsesPerLength;
        }

        public DefectLocalisation Curr
        {
            get { return At(currIdx); }
        }

        public DefectLocalisation Next
        {
            get { return At(currIdx + 1); }
        }

        /// <summary>
        /// The first stop after the current one that lies at another position.
        /// </summary>
        public DefectLocalisation NextPos
        {
            get { return At(NextPosIndex()); }
        }

        public bool StepToNextPos()
        {
            currIdx = NextPosIndex();
            return currIdx < positions.Count;
        }

        /// <summary>
        /// Moves the current stop to the first one that is not behind the given positions (single
        /// stops are compared with singlePos, extended ones with areaPos). False when none is left.
        /// </summary>
        public bool SpoolToPos(double singlePos, double areaPos, double toleranceDist)
        {
            currIdx = 0;
            while (currIdx < positions.Count
                   && positions[currIdx].PosEnd + toleranceDist < (positions[currIdx].IsExtended ? areaPos : singlePos))
                currIdx++;
            return currIdx < positions.Count;
        }

        public bool SpoolToPos(double singlePos, double areaPos, double toleranceDist, bool running,
            out bool spoolMoved, out double syncPosBefore)
        {
            // Spooling never changes the list itself, so no new sync is needed.
            spoolMoved = false;
            syncPosBefore = singlePos;
            return SpoolToPos(singlePos, areaPos, toleranceDist);
        }

        /// <summary>
        /// The winder passed the current stop: true when it had been handled there.
        /// </summary>
        public bool RanThroughCurrDefectPos()
        {
            NextDefectInfo curr = At(currIdx);
            return curr != null && curr.IsHandled;
        }

        /// <summary>
        /// The winder stopped at the current stop: its defects are handled, in the list and in the
        /// reel's protocol.
        /// </summary>
        public bool StoppedAtCurrDefectPos(out bool emdStopPrev, out double correctSyncPos)
        {
            NextDefectInfo curr = At(currIdx);
            emdStopPrev = false;
            correctSyncPos = curr != null ? curr.Pos : 0.0;
            if (curr == null || curr.IsSkipped)
                return false;
            SetHandled(curr);
            return true;
        }

        /// <summary>
        /// A cut from start to end was made before the current stop: it becomes a waste area of the
        /// reel, and the stops inside it are handled.
        /// </summary>
        public bool CutBeforeCurrent(bool handleAtAreaStop, double start, double end)
        {
            if (protocol == null || !protocol.Cut(start, placeStartInFormat, end, adaptPlaceEnd))
                return false;
            foreach (NextDefectInfo info in positions.Where(p => p.Pos >= start && p.PosEnd <= end && !p.IsHandled))
                SetHandled(info);
            return true;
        }

        /// <summary>
        /// Area number of the stop that holds the defect, or -1.
        /// </summary>
        public int DefectPos(string defectId)
        {
            NextDefectInfo info = positions.FirstOrDefault(p => p.Id == defectId);
            return info != null ? info.PosAreaNb : -1;
        }

        public DefectLocalisation DefectAtOffsetFrom(string defectId, int offset)
        {
            int idx = positions.FindIndex(p => p.Id == defectId);
            return idx < 0 ? null : At(idx + offset);
        }

        public DefectLocalisation DefectAtOffsetFromCurr(int offset)
        {
            return At(currIdx + offset);
        }

        /// <summary>
        /// Marks the defect skipped (or skipped for the view only) and writes the skip into the
        /// reel's protocol.
        /// </summary>
        public bool SkipDefect(string defectId, bool writeToProtocol, bool forVisOnly)
        {
            NextDefectInfo info = positions.FirstOrDefault(p => p.Id == defectId);
            if (info == null)
                return false;
            if (forVisOnly)
                info.SetSkippedForVis();
            else
                info.SetSkipped();
            if (writeToProtocol && protocol != null)
                protocol.SetSkip(info.AffectedGroups);
            return true;
        }

        /// <summary>
        /// The defects of the next stop: the first stop from the current one that is neither
        /// skipped nor handled, with the stops that overlap it. Keyed by the stop's id.
        /// </summary>
        public Dictionary<string, List<DefectVisInfo>> GetNextDefects()
        {
            return NextStops().ToDictionary(p => p.Id, p => p.VisInfo);
        }

        public List<List<DefectGroupInfo>> GetDefectGroupsAffectedByNextDefects()
        {
            return NextStops().Select(p => p.AffectedGroups).ToList();
        }

        /// <summary>
        /// The defect groups of every stop handled so far, in the order they were handled.
        /// </summary>
        public List<List<DefectGroupInfo>> GetDefectGroupsHandled()
        {
            return handled.ToList();
        }

        /// <summary>
        /// The lanes the stop's defects lie on, by the lanes' order in the reel.
        /// </summary>
        internal bool[] AffectedLanes(DefectLocalisation def)
        {
            var info = def as NextDefectInfo;
            if (info == null || laneIds.Count == 0)
                return null;
            return laneIds.Select(id => info.AffectedGroups.Any(g => g.LaneId == id)).ToArray();
        }

        private List<NextDefectInfo> NextStops()
        {
            NextDefectInfo first = positions.Skip(currIdx).FirstOrDefault(p => !p.IsSkipped && !p.IsHandled);
            if (first == null)
                return new List<NextDefectInfo>();
            return positions.Skip(currIdx)
                .Where(p => !p.IsSkipped && !p.IsHandled && p.Pos >= first.Pos && p.Pos <= first.PosEnd + tolerance)
                .ToList();
        }

        private void SetHandled(NextDefectInfo info)
        {
            if (info.IsHandled)
                return;
            info.SetHandled();
            handled.Add(info.AffectedGroups);
            if (protocol != null)
                protocol.SetHandled(info.AffectedGroups);
        }

        private int NextPosIndex()
        {
            NextDefectInfo curr = At(currIdx);
            if (curr == null)
                return positions.Count;
            int idx = currIdx + 1;
            while (idx < positions.Count && positions[idx].Pos <= curr.Pos)
                idx++;
            return idx;
        }

        private NextDefectInfo At(int idx)
        {
            return idx >= 0 && idx < positions.Count ? positions[idx] : null;
        }
    }
}
