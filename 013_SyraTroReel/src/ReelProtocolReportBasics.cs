/*
 * Holds marker class definitions and marker events for a reel protocol, and turns raw marker
 * events into combined position intervals. SynchronisationData.CompleteAndCalcAbsPosition drives
 * the flow: it looks up each MarkerData's MarkerDefClass by its type string, completes the
 * marker's positions and lateral range, sorts the list, then pairs valid STATUS and
 * SWITCH_COMPLEMENT markers into SyncMarkerData entries through AddIfFit and FitsTo. A
 * SyncMarkerData then reports a start and end position, widening an unpaired marker to the first
 * or last valid reel position. Many properties have empty private setters, so they only ever show
 * their backing fields. SubProtocolIdGenerator builds follower ids from a base id and a counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;

namespace SyraTro.Reel
{
   //******** subprotocol basic data classes  ************
   /// <summary>
   /// Marker data definition class
   /// (is part of system configuration data and available via service method calls)
   /// </summary>
   [DataContractAttribute]
    public class MarkerDefClass
   {
      [DataMemberAttribute]
      protected UInt16[] visColor;           // future option (after logi preparation)
      [DataMemberAttribute]
      protected MarkerType mType;
      [DataMemberAttribute]
      protected MarkerStatusType activateStatus;

      /// <summary>
      /// Defaults are an IMAGE type with UNDEF activation and no color. The constructor is
      /// protected, so instances come from derived types or deserialization.
      /// </summary>
      protected MarkerDefClass()
      {
         mType = MarkerType.IMAGE;
         activateStatus = MarkerStatusType.UNDEF;
         visColor = null;
      }
      // Properties
      [DataMemberAttribute]
      public UInt16[] VisColor
      {
         get { return visColor; }
         // The empty private setter discards any assigned value, so the property always shows the
         // field as it is.
         private set { }
      }
      [DataMemberAttribute]
      public MarkerType MType
      {
         get { return mType; }
         private set { }
      }
      [DataMemberAttribute]
      public MarkerStatusType ActivateStatus
      {
         get { return activateStatus; }
         private set { }
      }

      /// <summary>
      /// Both SWITCH and SWITCH_COMPLEMENT count as switch types here. STATUS does not.
      /// </summary>
      internal Boolean IsSwitchType()
      {
         return (MarkerType.SWITCH == mType) || (MarkerType.SWITCH_COMPLEMENT == mType);
      }
      internal Boolean IsStatusType()
      {
         return (MarkerType.STATUS == mType);
      }
   }

   /// <summary>
   /// Collection of marker data class description 
   /// (is part of system configuration data and available via service method calls)
   /// </summary>
   [DataContractAttribute]
    public class MarkersClassDefinition
   {
      [DataMemberAttribute]
      protected Dictionary<String, MarkerDefClass> allDefClasses;

      protected MarkersClassDefinition()
      {
         // The dictionary maps a marker type string, as found in MarkerData.Type(), to its
         // definition.
         allDefClasses = new Dictionary<string, MarkerDefClass>();
      }
      /// <summary>
      /// Copies the entries into a new dictionary, but the MarkerDefClass values stay shared with
      /// the source. A null source, or a null source dictionary, gives an empty collection.
      /// </summary>
      protected MarkersClassDefinition(MarkersClassDefinition src) : this()
      {
         if (src != null)
         {
            if (src.allDefClasses != null)
            {
               foreach (KeyValuePair<String, MarkerDefClass> mkd in src.allDefClasses)
               {
                  allDefClasses.Add(mkd.Key, mkd.Value);
               }
            }
         }
      }
      // Properties
      [DataMemberAttribute]
      public Dictionary<String, MarkerDefClass> AllDefClasses
      {
         get { return allDefClasses; }
         private set { }
      }
      [DataMemberAttribute]
      public string[] ClassNames
      {
         // Returns the keys in dictionary enumeration order. It returns an empty array for an
         // empty dictionary and null only when the dictionary itself is null.
         get
         {
            string[] names = null;
            if (allDefClasses != null)
            {
               int nn = 0;
               names = new string[allDefClasses.Count];
               foreach (string s in allDefClasses.Keys)
               {
                  names[nn++] = s;
               }
            }
            return names;
         }
         private set { }
      }

      // Methods
      public MarkerDefClass GetClassDefinition(string className)
      {
         // Returns null when the name is unknown. A null className makes Dictionary.TryGetValue
         // throw ArgumentNullException.
         MarkerDefClass res = null;
         if (allDefClasses != null)
         {
            if (allDefClasses.TryGetValue(className, out res))
            {
               // res has the result
            }
         }
         return res;
      }

      /// <summary>
      /// Merges without overwriting, so existing definitions win. For example, if this holds "A"
      /// and addDefs holds "A" and "B", only "B" is added and this "A" is kept.
      /// </summary>
      internal void ExtendWith(MarkersClassDefinition addDefs)
      {
         if (addDefs != null)
         {
            Dictionary<string, MarkerDefClass> toAdd = addDefs.AllDefClasses;
            if (toAdd != null)
            {
               foreach (KeyValuePair<string, MarkerDefClass> kvp in toAdd)
               {
                  if (!allDefClasses.ContainsKey(kvp.Key))
                  {
                     allDefClasses.Add(kvp.Key, kvp.Value);
                  }
               }
            }
         }
      }

      internal Boolean IsSwitchType(string type)
      {
         // A null, empty or unknown type name gives false, never an exception.
         if ((type != null) && (type != "") && (allDefClasses != null) && (allDefClasses.ContainsKey(type)))
         {
            return allDefClasses[type].IsSwitchType();
         }
         return false;
      }

      internal Boolean IsStatusType(string type)
      {
         if ((type != null) && (type != "") && (allDefClasses != null) && (allDefClasses.ContainsKey(type)))
         {
            return allDefClasses[type].IsStatusType();
         }
         return false;
      }

      /// <summary>
      /// This version throws ReelDataException whenever it is not overridden.
      /// </summary>
      virtual internal ReportElement GetReportElem()
      {
         throw new ReelDataException("MarkersClassDefinition.GetReportElem(): forbidden");
      }

   }

   //******** subprotocol mix data classes  ************
   /// <summary>
   /// synchronisation data combined from marker data
   /// </summary>
   [DataContractAttribute]
    public class SyncMarkerData
   {
      /// <summary>
      /// The first marker is set by the constructor. The second is filled at most once, by
      /// AddIfFit.
      /// </summary>
      [DataMemberAttribute]
      private MarkerData firstMarker;
      [DataMemberAttribute]
      private MarkerData secondMarker;
      [DataMemberAttribute]
      private double lastValidReelPos;
      [DataMemberAttribute]
      private double firstValidReelPos;

      /// <summary>
      /// Stores the valid reel range so that Pos and EndPos can widen a marker that has no partner.
      /// </summary>
      internal SyncMarkerData(MarkerData init, double firstPos, double lastPos)
      {  // for full sections (visScale == 1); not for OH section
         firstMarker = init;
         firstValidReelPos = firstPos;
         lastValidReelPos = lastPos;
      }

      //Properties
      [DataMemberAttribute]
      public List<MarkerData> Markers
      {
         // Builds a new list with zero, one or two markers, in first-then-second order.
         get 
         {
            List<MarkerData> result = new List<MarkerData>();
            if (firstMarker != null)
            {
               result.Add(firstMarker);
            }
            if (secondMarker != null)
            {
               result.Add(secondMarker);
            }
            return result; 
         }
         private set {}
      }
      [DataMemberAttribute]
      public MarkerImgSectionData ImageInfo
      {
         // Image data comes only from the first marker. A second marker's image is never shown.
         get 
         {
            if (firstMarker != null)
            {
               return firstMarker.ImageInfo; 
            }
            return null;
         }
         private set { }
      }

      [DataMemberAttribute]
      public double Pos
      {
         // A pair gives the smaller of the two positions, e.g. 120.0 and 80.0 give 80.0. A lone
         // combinable marker that turns active starts at its own position; otherwise the interval
         // reaches back to firstValidReelPos. With no first marker the result is -1.0.
         get 
         {
            if (firstMarker != null)
            {
               if (secondMarker != null)
               {
                  return Math.Min(firstMarker.AbsPosition, secondMarker.AbsPosition);
               }
               if (IsTypeToCombine(firstMarker))
               { // extend interval to available data (required for UnloadWithinFull condition def) 
                  if (firstMarker.GetsActive())
                  {
                     return firstMarker.AbsPosition;
                  }
                  return firstValidReelPos;
               }
               return firstMarker.AbsPosition;
            }
            return -1.0;
         }
         private set { }
      }
      [DataMemberAttribute]
      public double EndPos
      {
         // This mirrors Pos. A pair gives the larger position. A lone STATUS marker at 50 that
         // turns active, with lastValidReelPos 900, spans [50, 900]. If it does not turn active
         // and firstValidReelPos is 0, it spans [0, 50].
         get
         {
            if (firstMarker != null)
            {
               if (secondMarker != null)
               {
                  return Math.Max(firstMarker.AbsPosition, secondMarker.AbsPosition);
               }
               if (IsTypeToCombine(firstMarker))
               {  // extend interval to available data (required for AreaPresentFull condition def)  
                  if (firstMarker.GetsActive())
                  {
                     return lastValidReelPos;
                  }
                  return firstMarker.AbsPosition;
               }
               return firstMarker.AbsPosition;
            }
            return -1.0;
         }
         private set { }
      }
      [DataMemberAttribute]
      public MarkerType MType
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.MType;
            }
            // With no marker the type falls back to IMAGE, the same default as in MarkerDefClass.
            return MarkerType.IMAGE;
         }
         private set { }
      }
      [DataMemberAttribute]
      public string Type
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.Type();
            }
            return "";
         }
         private set { }
      }
      [DataMemberAttribute]
      public string Content
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.Content();
            }
            return "";
         }
         private set { }
      }
      [DataMemberAttribute]
      public string Reason
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.Reason();
            }
            return "";
         }
         private set { }
      }
      [DataMemberAttribute]
      public MarkerStatusType Status
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.Status();
            }
            return MarkerStatusType.UNDEF;
         }
         private set { }
      }
      [DataMemberAttribute]
      public FullXCoords LateralRange
      {
         get
         {
            if (firstMarker != null)
            {
               return firstMarker.LateralRange();
            }
            return null;
         }
         private set { }
      }

      // Methods
      static internal Boolean IsTypeToCombine(MarkerData mData)
      {
         // The argument must be non-null, because MType is read directly.
         return (MarkerType.STATUS == mData.MType) || (MarkerType.SWITCH_COMPLEMENT == mData.MType);
      }

      internal bool AddIfFit(MarkerData curr)
      {
         // The pair partner is taken only while exactly one slot is filled. The first marker's
         // FitsTo decides whether it matches.
         if ((firstMarker != null) && (secondMarker == null))
         {
            if (firstMarker.FitsTo(curr))
            {
               secondMarker = curr;
               return true;
            }
         }
         return false;
      }
   }

   //******** subprotocol data classes  ************
   /// <summary>
   /// Image section data connected to marker data
   /// </summary>
   [DataContractAttribute]
    public class MarkerImgSectionData : FullSectionCoords
   {
      [DataMemberAttribute]
      protected ImageClipData imageInfo;

      public MarkerImgSectionData() : base() {}

      internal void CompleteMarkerSectionData(ProtocolFormatPositionAccessData posAccess)
      {
         // Nothing is set up when no image clip data exists. The order matters: Init seeds the
         // section from the original clip before the base coordinates and the clip's own
         // coordinates are completed from posAccess.
         if (imageInfo != null)
         {
            this.Init(imageInfo.OrigImgClip);
            base.CompleteCoordinates(posAccess);
            imageInfo.CompleteCoordinatesInfo(posAccess);
         }
      }

      /// <summary>
      /// This version throws ReelDataException whenever it is not overridden.
      /// </summary>
      virtual internal ReportElement GetReportElem()
      {
         throw new ReelDataException("MarkerImgSectionData.GetReportElem(): forbidden");
      }
   }

   /// <summary>
   /// protocol data for marker events
   /// </summary>
   [DataContractAttribute]
    public class MarkerData : FormatDateTimePos
    {
        [DataMemberAttribute]
        protected string id;
        [DataMemberAttribute]
        protected string content;
        [DataMemberAttribute]
        protected string reason;
        [DataMemberAttribute]
        protected MarkerStatusType status;
        /// <summary>
        /// The type string is the key looked up in MarkersClassDefinition to find mType and
        /// activeStatus.
        /// </summary>
        [DataMemberAttribute]
        protected string type;                       // MType defined in class definition
        [DataMemberAttribute]
        protected XIntervalCoords coordDesc;         // lateral range from server input, interval represents full coordinate range in mm
        [DataMemberAttribute]
        protected FullXCoords positionCoords;        // lateral range from server input combined with ref info
        [DataMemberAttribute]
        protected MarkerImgSectionData imageInfo;
        /// <summary>
        /// This stays IMAGE until CompleteMarkerData copies it from a definition, and an IMAGE
        /// marker never passes IsValid.
        /// </summary>
        [DataMemberAttribute]
        private MarkerType mType;                    // from definition: attribute image or switch or status
        [DataMemberAttribute]
        private MarkerStatusType activeStatus;       // from definition: attribute or status activation turn
        /// <summary>
        /// Set from posAccess.TurnDirectionMode. When true, Status() reports a SWITCH marker's ON
        /// and OFF reversed.
        /// </summary>
        [DataMemberAttribute]
        private Boolean turn;

        /// <summary>
        /// id and reason stay null here. positionCoords and imageInfo also stay null until input
        /// processing and CompleteMarkerData fill them.
        /// </summary>
        protected MarkerData() : base()
        {
            content = "";
            status = MarkerStatusType.UNDEF;
            type = "";
            /** no coordDesc !! setup in input processing */
            coordDesc = null;
            positionCoords = null;
            mType = MarkerType.IMAGE;
            activeStatus = MarkerStatusType.UNDEF;
            turn = false;
            // no imageInfo !! setup in input processing
        }

        /// <summary>
        /// Copied coordinate, image and definition fields are shared references, not clones.
        /// </summary>
        protected MarkerData(MarkerData src) : base(src)
        {
            if (src != null)
            {
                // id extended in constructor!
                content = src.content;
                status = src.status;
                type = src.type;
                coordDesc = src.coordDesc;
                positionCoords = src.positionCoords;
                imageInfo = src.imageInfo;
                mType = src.mType;
                activeStatus = src.activeStatus;
                turn = src.turn;
            }
        }

        [DataMemberAttribute]
        public MarkerImgSectionData ImageInfo
        {
            get { return imageInfo; }
            private set { }
        }
        [DataMemberAttribute]
        internal MarkerType MType
        {
            get { return mType; }
            private set { }
        }
        [DataMemberAttribute]
        internal MarkerStatusType ActiveStatus
        {
            get { return activeStatus; }
            private set { }
        }

        internal override Boolean IsValid()
        {
            // A marker is valid only if its type is not IMAGE, its base data is valid, it has a
            // lateral range, and that range is wider than ReadWriteCoords.LargeFailEpsVal.
            return (MarkerType.IMAGE != mType) && base.IsValid() && (positionCoords != null) && (ReadWriteCoords.LargeFailEpsVal < positionCoords.Width);
        }
        internal String Id()
        {
            return id;
        }
        public string Content()
        {
            return content;
        }
        public string Reason()
        {
            return reason;
        }
        public string Type()
        {
            return type;
        }
        public MarkerStatusType Status()
        {
            // An IMAGE type or an UNDEF status always gives UNDEF. A STATUS marker, or any marker
            // with turn false, gives its raw status.
            if ((MarkerType.IMAGE != mType) && (MarkerStatusType.UNDEF != status))
            {
                if ((MarkerType.STATUS == mType) || !turn)
                {
                    return status;
                }
                // This is reached only for non-STATUS types with turn true. For example, a SWITCH
                // marker with status OFF reports ON. Any status other than ON or OFF falls through
                // to UNDEF.
                if (MarkerStatusType.OFF == status)
                {
                    return MarkerStatusType.ON;
                }
                if (MarkerStatusType.ON == status)
                {
                    return MarkerStatusType.OFF;
                }
            }
            return MarkerStatusType.UNDEF;
        }
        public Boolean GetsActive()
        {
            // With no activation status defined, every marker counts as turning active. Otherwise
            // the turn-adjusted Status() must equal activeStatus.
            if (MarkerStatusType.UNDEF != activeStatus)
            {
                return Status() == activeStatus;
            }
            return true;
        }
        public MarkerStatusType Switch()
        {
            // This gives the raw status without the turn reversal that Status() applies, and only
            // for switch types.
            if ((MarkerType.SWITCH_COMPLEMENT == mType) || (MarkerType.SWITCH == mType))
            {
                return status;
            }
            return MarkerStatusType.UNDEF;
        }
        public FullXCoords LateralRange()
        {
            return positionCoords;
        }

        internal void CompleteMarkerData(MarkerDefClass ownDef, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            // The base positions are completed first, using the cut positions, before the lateral
            // range is built.
            base.CompleteAndCalcAbsPosition(posAccess, cutPosList);

            // Markers without a lateral range from input get the full width of the standard full
            // format section.
            if (coordDesc != null)
            {
                positionCoords = new FullXCoords(coordDesc, posAccess);
            }
            else
            {  // standard full section section
                Rect imgClip = posAccess.StandardFullFormatSection;
                positionCoords = new FullXCoords(new XIntervalCoords(imgClip.Left, imgClip.Right), posAccess);
            }
            if (imageInfo != null)
            {
                imageInfo.CompleteMarkerSectionData(posAccess);
            }
            // Set before the definition is applied, so Status() and GetsActive() use the current
            // turn mode from here on.
            turn = posAccess.TurnDirectionMode; // = current class attribute

            // complete definition relevant data
            if (ownDef != null)
            {
                // A marker with no matching definition keeps mType IMAGE and is later dropped by
                // IsValid.
                mType = ownDef.MType;
                activeStatus = ownDef.ActivateStatus;
                // A STATUS definition whose activation status differs from this marker's raw
                // status turns the marker into SWITCH. For example, activate ON with status OFF
                // gives SWITCH, so IsTypeToCombine is false and the marker stays unpaired.
                if ((mType == MarkerType.STATUS) && (activeStatus != status))
                { // mType by direction processing
                    mType = MarkerType.SWITCH; 
                }
            }
        }

        internal bool FitsTo(MarkerData currComp)
        {
            if (null != currComp)
            {
                // Partners need the same mType and type string, an equal lateral range, and raw
                // statuses that are both defined and different, e.g. ON then OFF. This reads
                // positionCoords directly, so CompleteMarkerData must already have run.
                if ((mType == currComp.mType) && (type == currComp.Type()) && 
                    positionCoords.IsEqual(currComp.positionCoords) && (MarkerStatusType.UNDEF != status) && 
                    (MarkerStatusType.UNDEF != currComp.status) && (status != currComp.status))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This version throws ReelDataException whenever it is not overridden.
        /// </summary>
        virtual internal ReportElement GetReportElem()
        {
            throw new ReelDataException("MarkerData.GetReportElem(): forbidden");
        }
    }

   /// <summary>
   /// collection of marker events with class definition
   /// </summary>
   [DataContractAttribute]
    public class SynchronisationData
   {
      // marker event back ground data
      [DataMemberAttribute]
      protected MarkersClassDefinition syncMarkersDef;
      // single marker events
      [DataMemberAttribute]
      protected List<MarkerData> syncPosList;
      // combined marker events
      [DataMemberAttribute]
      private List<SyncMarkerData> combinedMarkers;

      /// <summary>
      /// combinedMarkers stays null until CompleteAndCalcAbsPosition runs, so Markers() can return
      /// null.
      /// </summary>
      protected SynchronisationData()
      {
         syncPosList = new List<MarkerData>();
         syncMarkersDef = null;
      }

      internal MarkersClassDefinition MarkersDef()
      {
         return syncMarkersDef;
      }

      internal List<SyncMarkerData> Markers()
      {
         return combinedMarkers;
      }

      /// <summary>
      /// With a null or empty event list, nothing runs and combinedMarkers keeps its previous
      /// value.
      /// </summary>
      internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
      {
         if (syncPosList != null)
         {
            if (syncPosList.Any())
            {
               foreach (MarkerData mData in syncPosList)
               {
                  MarkerDefClass markerClassDef = null;
                  if (syncMarkersDef != null)
                  {
                     // A type with no definition passes null to CompleteMarkerData, which leaves
                     // the marker as IMAGE.
                     if ((syncMarkersDef.AllDefClasses != null) && (mData.Type() != null))
                     {
                        syncMarkersDef.AllDefClasses.TryGetValue(mData.Type(), out markerClassDef);
                     }
                  }
                  mData.CompleteMarkerData(markerClassDef, posAccess, cutPosList);
               }
               // Sorting happens after positions are completed, so each marker is offered to the
               // existing entries in comparer order.
               syncPosList.Sort(new FormatDateTimePosComparer());

               // The combined list is rebuilt from scratch on every call, so earlier entries are
               // discarded.
               combinedMarkers = new List<SyncMarkerData>();
               foreach (MarkerData mData in syncPosList)
               {
                  // Invalid markers, including every IMAGE marker, are left out of the combined
                  // list entirely.
                  if (mData.IsValid())
                  {
                     Boolean added = false;
                     if (SyncMarkerData.IsTypeToCombine(mData))
                     {
                        // Only STATUS and SWITCH_COMPLEMENT markers are merged. A marker that
                        // finds no partner starts its own entry. An entry that already holds two
                        // markers accepts no further marker through AddIfFit.
                        for (int i = 0; i < combinedMarkers.Count(); i++)
                        {
                           if (combinedMarkers[i].AddIfFit(mData))
                           {
                              added = true;
                              break;
                           }
                        }
                     }
                     if (!added)
                     {
                        // Every entry gets the reel's valid range, so Pos and EndPos can widen it
                        // while it has no partner.
                        combinedMarkers.Add(new SyncMarkerData(mData, posAccess.FirstValidReelPosition, posAccess.LastValidReelPosition));
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Only the markers' absolute positions are recalculated. combinedMarkers holds the same
      /// MarkerData objects, so its Pos and EndPos follow, but the list is neither re-sorted nor
      /// re-paired.
      /// </summary>
      public void UpdateAbsPositions(CutPositions cutPosList)
      {
         if (syncPosList != null)
         {
            if (syncPosList.Any())
            {
               foreach (MarkerData mData in syncPosList)
               {
                  mData.UpdateAbsPosition(cutPosList);
               }
            }
         }
      }
      
      virtual internal ReportElement GetReportElem()
      {
         throw new ReelDataException("SynchronisationData.GetReportElem(): forbidden");
      }
   }

   ///////////////////////////////////////////////////////////////////////////////////
   // service data classes (to assign image section data (SendSingleInspImgIdVec()) 
   // to subprotocol ids)
   public class SubProtocolAssignData : Dictionary<string, double[]>
   {
      /// <summary>
      /// Adds no members of its own; it is a dictionary from string keys to double arrays.
      /// </summary>
      public SubProtocolAssignData()
      {
      }
   }

   ///////////////////////////////////////////////////////////////////////////////////
   [DataContractAttribute]
   public class SubProtocolIdGenerator
   {
      public SubProtocolIdGenerator()
      {
      }

      public static string Follower(string baseId, UInt32 followCnt)
      {   // ReelGSendData.followNum
         // For example, base id "A" with followCnt 3 gives "A", then
         // ReelAppInitData.DirectoryGlue, then "3".
         string res = baseId + ReelAppInitData.DirectoryGlue + followCnt.ToString();
         return res;
      }
   }
}
