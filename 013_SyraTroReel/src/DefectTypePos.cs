/*
 * Describes where one defect type lies: the range position, its in-format mode and the
 * length-adjust flag go to the base class, while this class adds an identifier, a flag and the
 * lanes it covers. Either constructor builds a lane list owned by the object, and the properties
 * give read access to the stored fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class DefectTypePos : RangeFormatDateTimePosWithinFormatAccess
    {
        [DataMember]
        private string id;

        [DataMember]
        private bool isMacu;

        [DataMember]
        private List<string> laneIds;

        #region constructors

        public DefectTypePos(string defId, RangeFormatDateTimePos defPos, bool macu, List<string> lanes, 
            ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
            :base(defPos, sPosInFormat, adToFormatLength)
        {
            id = defId;
            isMacu = macu;
            // A null lane list leaves laneIds null rather than empty, so Lanes can return null.
            if (null != lanes)
            {
                laneIds = new List<string>();
                // Copying element by element keeps later changes to the caller's list away from
                // this object; inside the loop id names the lane string, not the field.
                foreach (string id in lanes)
                {
                    laneIds.Add(id);
                } // foreach(string id in lanes)
            } // if (null != lanes)
        } // DefectTypePos(string defId, RangeFormatDateTimePos defPos, bool macu, List<string> lanes, 
          //           ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)

        public DefectTypePos(string defId, RangeFormatDateTimePos defPos, bool macu, 
                             string laneId, ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
            : base(defPos, sPosInFormat, adToFormatLength)
        {
            id = defId;
            isMacu = macu;
            // A null lane id also leaves laneIds null; otherwise it becomes a one-element list.
            if (null != laneId)
            {
                laneIds = new List<string>();
                laneIds.Add(laneId);
            } // if (null != laneId)
        } // DefectTypePos(string defId, RangeFormatDateTimePos defPos, bool macu, 
          //                string laneId, ReelData.PosInFormatMode sPosInFormat, bool adToFormatLength)
        #endregion Constructors

        #region Properties

        [DataMember]
        public string Id
        {
            get { return id; }
            private set { }
        }
        [DataMember]
        public bool IsMacu
        {
            get { return isMacu; }
            private set { }
        }
        [DataMember]
        public List<string> Lanes
        {
            // Returns the stored list itself, so callers can change its lanes.
            get { return laneIds; }
            private set { }
        }

        #endregion Properties

    } // public class DefectTypePos : RangeFormatDateTimePosWithinFormatAccess
} // namespace SyraTro.Reel
