/*
 * Holds the inspection settings read from a protocol and prepares them for position lookups.
 * InspectionMasks keeps masks keyed by ID. When color-encoded image masks with colours are
 * present, it rebuilds that dictionary from them before each mask computes its absolute positions
 * from the position access and cut positions. InspectionData groups the protocol parts and
 * forwards completion and update calls to each part that is present, with the status protocol
 * required and handled first. The ID generators build IDs from a prefix, the current local time
 * and one static counter shared by all of them, and BarcodeIdGenerator turns order and reel IDs
 * into barcode text and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel
{

    [DataContract]
    public class InspectionMasks
    {
        [DataMember]
        protected Dictionary<string, InspectionMaskData> masks;//maps ID=> runtime mask described by ID
        [DataMember]
        protected InspectionImageMasks imageMasks;              //runtime mask data with color encoded
        /// <summary>
        /// Set by CompleteAndCalcAbsPosition, which stores a null input as the empty string.
        /// </summary>
        [DataMember]
        string idPrefix;

        protected InspectionMasks()
        {
            masks = new Dictionary<string, InspectionMaskData>();
            idPrefix = "";
        }
        /// <summary>
        /// The dictionary is new, but it holds the source's mask objects. imageMasks is not taken
        /// over and stays null, so CompleteAndCalcAbsPosition on the copy keeps these masks instead
        /// of rebuilding them from colours.
        /// </summary>
        protected InspectionMasks( InspectionMasks src) : this()
                {
            if( src!=null)
            {
                foreach( var entryInMask in src.masks)
                {
                    masks.Add( entryInMask.Key, entryInMask.Value);
                }
                idPrefix = "";
            }
        }

        [DataMember]
        internal InspectionImageMaskDisplayData ImgMasksDisplay //private set
        {
            get
            {
                // Null when no image masks were loaded.
                if( imageMasks!=null)
                    return imageMasks.ImgMasksDisplay;
                else
                    return null;
            }
            private set { } // allow deserialization
        }
        /// <summary>
        /// Returns a filtered copy holding only masks whose IsValid is true: null when there is no
        /// dictionary, and an empty dictionary when no mask is valid.
        /// </summary>
        internal Dictionary<string, InspectionMaskData> GetMasks()
        {
            Dictionary<string, InspectionMaskData> ret = null;
            if( masks != null)
            {
                ret = new Dictionary<string, InspectionMaskData>();
                foreach( var entryInMasks in masks)
                {
                    if( entryInMasks.Value.IsValid()) { ret.Add( entryInMasks.Key, entryInMasks.Value);}
                }
            }
            return ret;
        }
        /// <summary>
        /// Only recomputes positions for the new cut list; unlike CompleteAndCalcAbsPosition it
        /// never rebuilds masks from image colours.
        /// </summary>
        public void UpdateAbsPositions( CutPositions cutPosList)
        {
            if( masks!=null)
            {
                foreach( var entryInMask in masks)
                {
                    entryInMask.Value.UpdateAbsPositions( cutPosList);
                }
            }
        }
        public void CompleteAndCalcAbsPosition( string idPre, ReelProtocolPositionAccessData posAccess,
                CutPositions cutPosList)
        {
            if( idPre!=null)
            {
                idPrefix = idPre;
            }
            else
            {
                idPrefix = "";
            }

            // The dictionary is replaced only when the image masks have at least one colour;
            // otherwise the deserialized masks stay.
            if( imageMasks!=null)
            {
                if( imageMasks.ImgMasksDisplay!=null)
                {
                    if( imageMasks.ImgMasksDisplay.colours!=null)
                    {
                        if( imageMasks.ImgMasksDisplay.colours.Any())
                        {
                            masks = new Dictionary<string, InspectionMaskData>();
                            foreach( var entryInColors in imageMasks.ImgMasksDisplay.colours)
                            {
                                // Each colour becomes its own mask entry, holding one property
                                // object tied to the shared image masks. The key is "mask." plus
                                // the colour key, so colour key 3 gives "mask.3".
                                var mask = new InspectionMaskPropertiesFromImg( entryInColors.Key,
                                        entryInColors.Value, imageMasks);
                                var mPropList = new List<InspectionMaskProperties>();
                                mPropList.Add( mask);
                                var mData = new InspectionMaskDataFromImg( mPropList);
                                masks.Add( "mask."+entryInColors.Key, mData);
                            }
                        }
                    }
                }
            }

            if( masks!=null)
            {
                // Runs on whichever dictionary is now present, whether rebuilt or deserialized.
                foreach( var entryInMasks in masks)
                {
                    entryInMasks.Value.CompleteAndCalcAbsPosition( posAccess, cutPosList);
                }
            }
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException( "Call of GetReportElem  not implemented!");
        }
    }

    [DataContract]
    public class InspectionData
    {
        [DataMember]
        protected TimeProtocol shutDowns;
        [DataMember]
        protected LanesDescData lanes;
        [DataMember]
        protected UsesDescData uses;
        [DataMember]
        protected HundredProcInspectionStatusProtocol statusProtocol;
        [DataMember]
        protected InspectionReferenceImages refImages;
        [DataMember]
        protected InspectionDefectClassDefinition defClassDefinition;
        [DataMember]
        protected InspectionSensitivitySets sensitivitySets;
        [DataMember]
        protected InspectionMasks masks;

        protected InspectionData()
        {
        }
        /// <summary>
        /// Assigns each part from src; with a null src every part keeps its default.
        /// </summary>
        protected InspectionData( InspectionData src) : this()
        {
            if( src!=null)
            {
                shutDowns = src.shutDowns;
                lanes = src.lanes;
                uses = src.uses;
                statusProtocol = src.statusProtocol;
                refImages = src.refImages;
                defClassDefinition = src.defClassDefinition;
                sensitivitySets = src.sensitivitySets;
                masks = src.masks;
            }
        }

        [DataMember]
        public TimeProtocol ShutDowns //private set
        { get { return shutDowns; } private set { } }
        [DataMember]
        internal LanesDescData Lanes //private set
        { get { return lanes; } private set { } }
        [DataMember]
        internal UsesDescData Uses //private set
        { get { return uses; } private set { } }
        [DataMember]
        internal HundredProcInspectionStatusProtocol StatusProtocol //private set
        { get { return statusProtocol; } private set { } }
        [DataMember]
        public InspectionReferenceImages RefImages //private set
        { get { return refImages; } private set { } }
        [DataMember]
        public InspectionDefectClassDefinition DefClassDefinition //private set
        { get { return defClassDefinition; } private set { } }
        [DataMember]
        internal InspectionSensitivitySets SensitivitySets //private set
        { get { return sensitivitySets; } private set { } }
        [DataMember]
        internal InspectionMasks Masks //private set
        { get { return masks; } private set { } }

        /// <summary>
        /// Needs both the sensitivity sets and the class definition; if either is missing the
        /// result is null.
        /// </summary>
        public Dictionary<string, double> GetClassSensValues()
        {
            if( SensitivitySets!=null)
            {
                if( DefClassDefinition!=null)
                {
                    return SensitivitySets.GetClassSensValues( DefClassDefinition);
                }
            }
            return null;
        }
        public InspectionParamGeometriesRanges GetInspectionParameters()
        {
            // Parts are handed over as stored, including any that are null.
            var inspParams = new InspectionParams( sensitivitySets, masks, statusProtocol);
            return inspParams.AllParams;
        }
        public void CompleteAndCalcAbsPosition( string idPrefix, ReelProtocolPositionAccessData posAccess,
                CutPositions cutPosList)
        {
            // A missing status protocol throws before any other part is touched; the other parts
            // are optional and are skipped when null.
            if( statusProtocol!=null)
            {
                statusProtocol.DetermineAbsPosAndEndOfStateData( idPrefix, posAccess, cutPosList);
            }
            else
            {
                throw new ReelDataException( "Status protocol not present");
            }
            if( refImages!=null)
            {
                // Reference images get only the prefix and position access, not the cut positions.
                refImages.CompleteData( idPrefix, posAccess);
            }
            if( sensitivitySets!=null)
            {
                // The class definition is passed along even when it is null.
                sensitivitySets.CompleteAndCalcAbsPosition( idPrefix, posAccess, cutPosList, defClassDefinition);
            }
            if( masks!=null)
            {
                masks.CompleteAndCalcAbsPosition( idPrefix, posAccess, cutPosList);
            }
        }
        public void UpdateAbsPositions( CutPositions cutPosList)
        {
            // Same rule as above; reference images take no part in position updates.
            if( statusProtocol!=null)
            {
                statusProtocol.UpdateAbsPositions( cutPosList);
            }
            else
            {
                throw new ReelDataException( "Status protocol not present");
            }
            if( sensitivitySets!=null)
            {
                sensitivitySets.UpdateAbsPositions( cutPosList);
            }
            if( masks!=null)
            {
                masks.UpdateAbsPositions( cutPosList);
            }
        }
        internal bool AssignSpliceInfo( SplicesProtocol splices)
        {
            // False when there is no status protocol to receive the splices.
            if( statusProtocol!=null)
            {
                return statusProtocol.AssignSpliceInfo( splices);
            }
            return false;
        }
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException( "Call of GetReportElem  not implemented!");
        }

        /// <summary>
        /// The alias names share the values of the first three members, so parsing "RECT",
        /// "Rectangle" or "rectangular" gives the same value.
        /// </summary>
        public enum InspectionMaskType
        {
            rectangular,
            elliptic,
            undef,
            Rectangle = rectangular, RECT = rectangular, Ellipse = elliptic, ELLIPSE = elliptic, Undefined = undef
        }
    }

#region generator classes for IDs
    [DataContract]
    public class IdGenerator
    {
        [DataMember]
        static private uint counter = 0;
        public IdGenerator() {}
        protected static string Next( string baseName)
        {
            // baseName + hashing of date + counter
            DateTime now = DateTime.Now;
            // The years since 1970 are added to the month number, then day, hour, minute and
            // second are appended as unpadded decimals.
            string yday = ((Math.Abs(now.Year - 1970) + now.Month).ToString()
                    + now.Day.ToString() + now.TimeOfDay.Hours.ToString()
                    + now.TimeOfDay.Minutes.ToString() + now.TimeOfDay.Seconds.ToString());
            // The ID carries the counter value from before the increment.
            string ret = baseName + yday + counter.ToString();
            // Wraps to 0 after 32766 because the modulus is short.MaxValue (32767). It is a single
            // static field, so every generator subclass advances the same counter.
            counter = (counter + 1) % (uint)short.MaxValue;
            return ret;
        }

    }//end of class IdGenerator
    [DataContract]
    public class LaneIdGenerator : IdGenerator
    {
        public LaneIdGenerator()
        {}
        [DataMember]
        private static string baseName = "id.usedef.";
        /// <summary>
        /// Each subclass passes its own prefix to the shared base generator.
        /// </summary>
        public static string Next()
        {
            return IdGenerator.Next( baseName);
        }
    }//end of class LaneIdGenerator
    [DataContract]
    public class UseAreaIdGenerator : IdGenerator
    {
        public UseAreaIdGenerator()
        {}
        [DataMember]
        private static string baseName = "id.useare.";
        public static string Next()
        {
            return IdGenerator.Next( baseName);
        }
    }//end of class UseAreaIdGenerator
    [DataContract]
    public class UseIdGenerator : IdGenerator
    {
        public UseIdGenerator()
        {}
        [DataMember]
        private static string baseName = "id.use.";
        public static string Next()
        {
            return IdGenerator.Next( baseName);
        }
        /// <summary>
        /// Builds a dotted ID with no time or counter, for example base "u" with x 2 and y 5 gives
        /// "u.2.5".
        /// </summary>
        public static string GenId( string commonBase, uint x, uint y)
        {
            return commonBase + "." + x + "." + y;
        }
    }//end of class UseIdGenerator
    [DataContract]
    public class MacuAreaIdGenerator : IdGenerator
    {
        public MacuAreaIdGenerator()
        {}
        [DataMember]
        private static string baseName = "id.macree.";
        public static string Next()
        {
            return IdGenerator.Next( baseName);
        }
    }//end of class MacuAreaIdGenerator
    [DataContract]
    public class OrderProtIdGenerator : IdGenerator
    { 
        public OrderProtIdGenerator()
        {}
        [DataMember]
        protected static string  baseName = "orderproto";
        public static string Next()
        {
            return IdGenerator.Next( baseName);
        }
   }//end of class OrderProtIdGenerator
    [DataContract]
    public class BarcodeIdGenerator : OrderProtIdGenerator
    {
        public BarcodeIdGenerator(){}
        /// <summary>
        /// Returns the order ID unchanged.
        /// </summary>
        public static string GetOrderBarcodePart( string orderId)
        {
            string ret = orderId;
            return ret;
        }
        /// <summary>
        /// Example: base "orderproto12" and reel "r.1" become "orderproto12_r.1", then "o12_r.1",
        /// then "o12_r_1", and finally "O12_R_1".
        /// </summary>
        public static string CompleteBarcodeWithReelId( string bcBase, string reelId)
        {
            string ret = bcBase;
            // A null reel ID adds nothing. With a null base and a reel ID, string concatenation
            // treats the null as empty and yields "_" plus the reel ID.
            if( reelId != null)
            {
                ret += "_" + reelId;
            }
            // Both arguments null is the only case that returns null.
            if( ret != null)
            {
                ret = ret.Replace( OrderProtIdGenerator.baseName, "o");
                ret = ret.Replace( ".", "_");
                ret = ret.ToUpper();
            }
            return ret;
        }
        /// <summary>
        /// Inverse of CompleteBarcodeWithReelId: underscores go back to dots and the leading "O"
        /// back to the order prefix, then the text after the first dot is the reel ID (a generated
        /// order ID holds no dot). The reel ID comes back upper case and with dots for its
        /// underscores, as the barcode keeps neither. Throws on a null bcId.
        /// </summary>
        public static void GetOrderAndReelFromBarcodeId( string bcId, out string orderId, out string reelId)
        {
            orderId = reelId = null;
                bcId = bcId.Replace( "_", ".");
                // Only the leading O stands for the order prefix; an O in the reel ID stays.
                if( bcId.StartsWith( "O"))
                    bcId = OrderProtIdGenerator.baseName + bcId.Substring( 1);

                // Example: "O12_R_1" becomes "O12.R.1" and then "orderproto12.R.1", giving order
                // "orderproto12" and reel "R.1".
                int indexId = bcId.IndexOf( '.');
                // No dot means the barcode carried no reel part, so the whole text is the order
                // ID.
                if( indexId < 0)
                {
                    orderId = bcId;
                    reelId = null;
                }
                else
                {
                    orderId = bcId.Substring( 0, indexId);
                    reelId = bcId.Substring( indexId + 1, bcId.Length - (indexId + 1));
                }
        }

    }//end of class BarcodeIdGenerator

#endregion

    //image orig data
    [DataContract]
    public class ImageFormatDateTime : FormatDateTimePos
    {
        /// <summary>
        /// Name() joins this name with protocolDir into a full path, in the same way as
        /// ImageLocData.Name.
        /// </summary>
        [DataMember]
        protected string name;
        [DataMember]
        protected string protocolDir;
        /// <summary>
        /// resolution in pixel / m (aka LPmm * 1000)
        /// </summary>
        [DataMember]
        protected ushort resolution;

        protected ImageFormatDateTime()
        {
            name = null;
            resolution = 0;
        }
        public string Name()
        {
            return System.IO.Path.GetFullPath( System.IO.Path.Combine( protocolDir, name));
        }
        public ushort Resolution() { return resolution;}
    }
}
