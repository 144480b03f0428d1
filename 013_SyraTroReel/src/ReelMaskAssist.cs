/*
 * Holds the serializable inspection settings for a reel: named sensitivity sets kept by id, mask
 * data made of area properties, and display data for image masks. Position updates pass down from
 * each collection to its elements, and the sensitivity collection can merge, per defect class, the
 * most sensitive value across all sets. Mask data completes each property's coordinates and range
 * by chaining each property to the next one and the last one to the end-of-validity position. It
 * then records, per property, what changed compared with its neighbour, walking forward or
 * backward by the turn direction mode. Properties defined only by ellipse parameters get an
 * enclosing rectangle derived from center, major vertex and eccentricity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// One sensitivity set; its display name is the customer name when set, otherwise the system
    /// name marked for translation, and all numeric queries go to sensitivityParams with false or
    /// zero results when that list is null.
    /// </summary>
    [DataContract]
    public class InspectionSensSet
    {
        [DataMember]
        protected bool isStandard;
        [DataMember]
        protected string systemName;   /**< name of the formats realization */
        [DataMember]
        protected string customerName; /**< customer defined name of the formats realization */
        [DataMember]
        protected InspectionSensitivityValidList sensitivityParams;

        /// <summary>
        /// Leaves every field at its default, so sensitivityParams may be null; each method below
        /// checks for that before forwarding.
        /// </summary>
        protected InspectionSensSet()
        {
        }

        // --- Getters and Setters ---

        [DataMember]
        internal bool IsStandard
        {
            get { return isStandard; }
            // The empty private setter only lets the DataContract serializer treat the property as
            // read-write; assigned values are discarded and the getter always returns the field.
            private set { /* for serialization */ }
        }

        [DataMember]
        internal InspectionSensitivityValidList SensitivityParams
        {
            get { return sensitivityParams; }
            private set { /* for serialization */ }
        }

        // --- Methods ---

        internal void UpdateAbsPositions(CutPositions cutPosList)
        {
            // Without a valid list there is nothing to update, so the call is silently skipped.
            if (sensitivityParams != null) sensitivityParams.UpdateAbsPositions(cutPosList);
        }

        /// <summary>
        /// Passes only posAccess and cutPosList on to the valid list; with a null list nothing is
        /// completed.
        /// </summary>
        public void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList, InspectionDefectClassDefinition classDefinitions, string unit)
        {
            if (sensitivityParams != null) sensitivityParams.CompleteAndCalcAbsPosition(posAccess, cutPosList);
        }

        internal string GetName(out bool nameToTranslate)
        {
            // Null and empty both count as no customer name, e.g. customerName "" gives systemName
            // with nameToTranslate true.
            if ((customerName != null) && (customerName != ""))
            {
                nameToTranslate = false;
                return customerName;
            }
            else
            {
                nameToTranslate = true;
                return systemName;
            }
        }

        public bool getMinMaxVal(string id, InspectionValueDefClass.ValueOrientation orient,
            out double mostSensVal, out double mostSensWarnThres,
            out double leastSensVal, out double leastSensWarnThres)
        {
            // All out values must be assigned on every path, so they are zeroed first; with no
            // valid list the caller gets false and four zeros.
            mostSensVal = mostSensWarnThres = leastSensVal = leastSensWarnThres = 0.0;

            if (sensitivityParams != null)
            {
                return sensitivityParams.getMinMaxVal(id, orient, out mostSensVal, out mostSensWarnThres, out leastSensVal, out leastSensWarnThres);
            }

            return false;
        }

        internal virtual ReportElement GetReportElem()
        {
            // Base classes have no report form; calling this on an instance that is not a derived
            // type that overrides it always throws.
            throw new ReelDataException("reporting root implementation missing"); // see derived class
        }
    }

    /// <summary>
    /// Collection of sensitivity sets keyed by id, with the unit system shared by all of them and
    /// an id prefix set during completion.
    /// </summary>
    [DataContract]
    public class InspectionSensitivitySets
    {
        // data members:
        [DataMember]
        protected Dictionary<string, InspectionSensSet> sensSets;
        [DataMember]
        protected string unitSystem;
        [DataMember]
        private string idPrefix;

        protected InspectionSensitivitySets()
        {
            // Starting with an empty dictionary lets GetSensSet, UpdateAbsPositions and the copy
            // constructor iterate without a null set.
            sensSets = new Dictionary<string, InspectionSensSet>();
            unitSystem = null;
            idPrefix = "";
        }

        /// <summary>
        /// Shallow copy: the new dictionary holds the same set objects as src, so changes to a set
        /// are seen through both; a null src yields an empty collection.
        /// </summary>
        protected InspectionSensitivitySets(InspectionSensitivitySets src)
            : this()
        {
            if (src != null)
            {
                foreach (KeyValuePair<string, InspectionSensSet> set in src.sensSets)
                {
                    // Add cannot meet a duplicate here because the keys come from another
                    // dictionary and the target starts empty.
                    sensSets.Add(set.Key, set.Value);
                }
                unitSystem = src.unitSystem;
                idPrefix = src.idPrefix;
            }
        }

        // --- Getters and Setters ---

        [DataMember]
        public string UnitSystem
        {
            get { return unitSystem; }
            private set { /* for serialization */ }
        }

        // --- Methods ---

        internal InspectionSensSet GetSensSet(string sensSetId)
        {
            if (sensSets != null)
            {
                InspectionSensSet sensSet;

                // A null id is filtered out because Dictionary.TryGetValue throws
                // ArgumentNullException on a null key; unknown ids also return null.
                if (sensSetId != null)
                {
                    if (sensSets.TryGetValue(sensSetId, out sensSet)) return sensSet;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards the cut positions to every set; sets without a valid list ignore the call.
        /// </summary>
        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            // go through all defect class entries ->
            foreach (InspectionSensSet sensSet in sensSets.Values)
            {
                sensSet.UpdateAbsPositions(cutPosList);
            }
        }

        /// <summary>
        /// Stores the prefix, turning null into an empty string, then completes every set with the
        /// collection's shared unit system.
        /// </summary>
        public void CompleteAndCalcAbsPosition(string idPre, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList, InspectionDefectClassDefinition classDefinitions)
        {
            if (idPre != null) idPrefix = idPre;
            else idPrefix = "";

            // go through all defect class entries ->
            foreach (var sensSet in sensSets)
            {
                InspectionSensSet set = sensSet.Value;
                set.CompleteAndCalcAbsPosition(posAccess, cutPosList, classDefinitions, unitSystem);
            }
        }

        /// <summary>
        /// Merges, per defect class id, the most sensitive value over all sets, keeping the smaller
        /// value unless the class orientation is ML, where the larger wins. Example: class X non-ML
        /// with values 3 and 2 gives 2; class Y with ML and values 3 and 5 gives 5. Classes no set
        /// knows are missing from the result, and a null def or null sensSets returns null.
        /// </summary>
        public Dictionary<string, double> GetClassSensValues(InspectionDefectClassDefinition def)
        {
            // defect class id refers to defect class index (indizes) AND defect class
            if (def != null)
            {
                if (sensSets != null)
                {
                    Dictionary<string, InspectionDefClass> allDefClasses = def.AllDefClasses;
                    Dictionary<string, double> sensValues = new Dictionary<string, double>();

                    double mostSensVal;
                    double mostSensWarnThres;
                    double leastSensVal;
                    double leastSensWarnThres;

                    foreach (InspectionSensSet sensSet in sensSets.Values)
                    {
                        foreach (KeyValuePair<string, InspectionDefClass> defClass in allDefClasses)
                        {
                            // getMinMaxVal returns false when the set has no valid list or does
                            // not know the class, so such pairs add nothing.
                            if ((sensSet.getMinMaxVal(defClass.Key, defClass.Value.ValOrientation,
                                out mostSensVal, out mostSensWarnThres, out leastSensVal, out leastSensWarnThres)))
                            {
                                if (sensValues.ContainsKey(defClass.Key))
                                {
                                    if (defClass.Value.ValOrientation != InspectionValueDefClass.ValueOrientation.ML)
                                    {   // more sensitive = smaller
                                        sensValues[defClass.Key] = Math.Min(sensValues[defClass.Key], mostSensVal);
                                    }
                                    else
                                    {   // more sensitive = larger
                                        sensValues[defClass.Key] = Math.Max(sensValues[defClass.Key], mostSensVal);
                                    }
                                }
                                else
                                {
                                    // The first set that knows a class supplies its starting
                                    // value; later sets only compete with it through Min or Max.
                                    sensValues.Add(defClass.Key, mostSensVal);
                                }
                            }
                        }
                    }
                    return sensValues;
                }
            }
            return null;
        }

        internal virtual ReportElement GetReportElem()
        {
            // Always throws here; a derived class must override this to give the collection a
            // report element.
            throw new ReelDataException("reporting root implementation missing"); // see derived class
        }
    }

    /// <summary>
    /// Mask property built from an image mask, carrying the surface colour codes, with its area
    /// taken from the clip rectangle of the masks' display image.
    /// </summary>
    [DataContract]
    public class InspectionMaskPropertiesFromImg : InspectionMaskProperties
    {
        // data members:
        [DataMember]
        private ushort[] colours; /**< image masking surface color codes - only needed for image based mask data */

        /// <summary>
        /// imgMasks, its display data and the display image must be non-null, because the clip
        /// rectangle is read from them during construction.
        /// </summary>
        internal InspectionMaskPropertiesFromImg(string sensSet, ushort[] colourCode, InspectionImageMasks imgMasks)
            : base(imgMasks)
        {
            sensSetId = sensSet;
            colours = colourCode;
            // Left false here; nothing in this class marks an image-based property as a
            // no-inspection area.
            noInspectFlag = false; // yet undefined
            coords = new ExtendSectionCoords(imgMasks.ImgMasksDisplay.img.OrigImgClip);
        }

        [DataMember]
        protected ushort[] Colours
        {
            get { return colours; }
            private set { /* for serialization */ }
        }
    }

    /// <summary>
    /// One mask area in a range of reel positions, given by a section rectangle or by ellipse
    /// parameters, tied to a sensitivity set or marked as not inspected, with a z-order and the
    /// changes recorded against a neighbouring property.
    /// </summary>
    [DataContract]
    public class InspectionMaskProperties : RangeFormatDateTimePos
    {
        // data members:

        [DataMember]
        protected string sensSetId;               /**< id assigns to inspection sensitivity plan (valid ranges) */
        [DataMember]
        protected bool noInspectFlag;             /**< flag marking this property as no inspection area (equivalent to sensitivity assignement 'none') */
        [DataMember]
        protected ExtendSectionCoords coords;     /**< defines the area affected */

        // the following items are necessary to understand original geometrical definition of a GEOMETRY_TYPE_ELLIPTIC property:

        [DataMember]
        protected double[] ellCenter;            //!< center point of defining ellipse, only used for external geometrical information
        [DataMember]
        protected double[] ellMajor;             //!< vertex of the longer axis
        [DataMember]
        protected double ellEccentric;           //!< eccentricity as reduction factor of the shorter half axes
        [DataMember]
        protected double[] ellMinor;             //!< vertices of the shorter axis
        [DataMember]
        protected double ellAngle;               //!< orientation of long axis vertex

        // these items are always to be calculated:
        [DataMember]
        protected ExtendSectionCoords ellNormRect; //!< rectangle that encloses the ellipse borderline

        [DataMember]
        protected int zorder; /**< zorder > 0 rectangles may overlap - the higher zorder, the higher overlap priority (front-most); otherwise destination order */

        [DataMember]
        private InspectionParamGeometryChanges propertyChanges;

        /// <summary>
        /// New properties start with zorder 1, so they take part in overlap priority rather than
        /// falling back to destination order.
        /// </summary>
        protected InspectionMaskProperties()
        {
            zorder = 1;
        }

        protected InspectionMaskProperties(RangeFormatDateTimePos src)
            : base(src)
        {
            zorder = 1;
        }

        /// <summary>
        /// Copies references, not contents: coords, the ellipse arrays and ellNormRect are shared
        /// with src, so changing one object affects both; propertyChanges is not copied and stays
        /// null.
        /// </summary>
        protected InspectionMaskProperties(InspectionMaskProperties src)
            : base(src)
        {
            if (src != null)
            {
                this.sensSetId = src.sensSetId;
                this.noInspectFlag = src.noInspectFlag;
                this.coords = src.coords; // assign reference! >>>
                this.ellCenter = src.ellCenter;
                this.ellMajor = src.ellMajor;
                this.ellEccentric = src.ellEccentric;
                this.ellAngle = src.ellAngle;
                this.ellMinor = src.ellMinor;
                this.ellNormRect = src.ellNormRect;
                this.zorder = src.zorder;
            }
        }

        // --- Getters and Setters ---

        [DataMember]
        internal ExtendSectionCoords Section
        {
            get { return coords; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal ExtendSectionCoords EllNormRect
        {
            get { return ellNormRect; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal double EllAngle
        {
            get { return ellAngle; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal string SensSetId
        {
            get { return sensSetId; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal bool IsNoInspect
        {
            get { return noInspectFlag; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal int ZOrder
        {
            get { return zorder; }
            private set { /* for serialization */ }
        }

        [DataMember]
        internal InspectionParamGeometryChanges PropertyChanges
        {
            get { return propertyChanges; }
            private set { /* for serialization */ }
        }

        // --- Methods ---

        internal bool IsValidGeom()
        {
            // A property without coordinates is never geometrically valid; coordinates appear only
            // after construction or ellipse completion.
            if (coords != null)
            {
                return coords.IsValid();
            }

            return false;
        }

        internal bool IsValidRange()
        {
            return base.IsValid();
        }

        /// <summary>
        /// Valid only when both the geometry and the inherited position range are valid; geometry
        /// is checked first.
        /// </summary>
        internal override bool IsValid()
        {
            if (IsValidGeom())
            {
                return IsValidRange();
            }

            return false;
        }

        /// <summary>
        /// Tells whether the area crosses the interval from left to right; without coordinates it
        /// never does.
        /// </summary>
        internal bool IsRelevant(double left, double right)
        {
            if (coords != null)
            {
                return coords.IntersectsWith(left, right);
            }

            return false;
        }

        /// <summary>
        /// Derives the ellipse's rotation angle, short-axis vertex, the unrotated rectangle
        /// ellNormRect and the enclosing rectangle in real position. Example: center (0,0), major
        /// (10,0), e 0.6 give a = 10, angle 0, b = 6, ellMinor (0,6) and both rectangles
        /// (-10,-6,20,12). ellCenter and ellMajor need at least two entries.
        /// </summary>
        private Rect determineCoordsFromEllipseParameters()
        {
            Rect ellIncRect = Rect.Empty;

            if (ellCenter != null)
            {
                if (ellMajor != null)
                {
                    // Eccentricity must lie in [0.5, 1.0]; outside that range Rect.Empty is
                    // returned and no coords are derived. At 1.0 the short axis equals the long
                    // axis and the ellipse is a circle.
                    if ((ellEccentric >= 0.5) && (ellEccentric <= 1.0))
                    {
                        // Vector from the center to the major vertex; its length is the long half
                        // axis and its direction gives the rotation.
                        double halfLongAxisX = ellMajor[0] - ellCenter[0]; // horz: real extent
                        double halfLongAxisY = ellMajor[1] - ellCenter[1]; // vert: real extent

                        double halfLongAxis = Math.Sqrt(halfLongAxisX * halfLongAxisX + halfLongAxisY * halfLongAxisY);

                        // Example: center (0,0) and major (0,10) give acos(0/10) = pi/2, i.e. the
                        // long axis points along Y.
                        ellAngle = Math.Acos(halfLongAxisX / halfLongAxis); // defines turn angle of '0' to ellMajor[0] (= angle of zero degree) into normalized position

                        // Short half axis b = e * a. For example, a = 10 and e = 0.6
                        // give b = 0.6 * 10 = 6.
                        double halfShortAxis = ellEccentric * halfLongAxis; // triangle side oposite to right angle

                        // rectangle containing the ellipse borderline:
                        ellNormRect = new ExtendSectionCoords(
                            new Rect(ellCenter[0] - halfLongAxis, ellCenter[1] - halfShortAxis, 2.0 * halfLongAxis, 2.0 * halfShortAxis)
                            );

                        // get point on short axis (Y) in normalized position: Y-value depends on angle:
                        double shortMinorX = halfShortAxis * Math.Cos(ellAngle + (Math.PI / 2.0)); // length of {ellC - ellMm<} in X-extension
                        // Turning the long-axis direction by pi/2 gives the short-axis direction;
                        // for angle 0 and b = 6 this is about (0,6).
                        double shortMinorY = halfShortAxis * Math.Sin(ellAngle + (Math.PI / 2.0)); // length of {ellC - ellMm<} in Y-extension

                        // get both vertices on short axis in real position:
                        ellMinor = new double[2]; // memory (will be memorized)!!
                        // This one short-axis vertex is kept in the field; the opposite vertex
                        // mirrors it through the center.
                        ellMinor[0] = ellCenter[0] + shortMinorX; ellMinor[1] = ellCenter[1] + shortMinorY;

                        double[] ellMinorV = new double[4];
                        ellMinorV[0] = ellCenter[0] + shortMinorX; ellMinorV[1] = ellCenter[1] + shortMinorY;
                        ellMinorV[2] = ellCenter[0] - shortMinorX; ellMinorV[3] = ellCenter[1] - shortMinorY;

                        double[] ellLsV = new double[4];
                        ellLsV[0] = ellMajor[0]; ellLsV[1] = ellMajor[1];
                        ellLsV[2] = ellCenter[0] - halfLongAxisX; ellLsV[3] = ellCenter[1] - halfLongAxisY;

                        // taking into account the ellipse's orientation in space, the enclosing rect size is determined through
                        // the combined x- and y-extents of both half axes (i.e. over short and over long axis direction)

                        // NOTE: these vertices may not be precisely the real extremities if the ellipse's orientation differs
                        // from the x- and y-directions - in this case the coordinates will be enlarged 
                        // (see complete normalized rectangle in this case 'ellipseBorderledNormPlanned' 'ellNormRect')

                        double extX = Math.Sqrt(halfLongAxisX * halfLongAxisX + shortMinorX * shortMinorX);
                        // Each extent combines the long and short half-axis components on that
                        // coordinate; for center (0,0), major (10,0) and b = 6, extX is 10 and
                        // extY is 6.
                        double extY = Math.Sqrt(halfLongAxisY * halfLongAxisY + shortMinorY * shortMinorY);
                        double maxx = ellCenter[0] + extX;
                        // The box spans the true extents of the rotated ellipse outline.
                        double minx = ellCenter[0] - extX;
                        double maxy = ellCenter[1] + extY;
                        double miny = ellCenter[1] - extY;

                        // outer enclosing rectangle to circle (in acual position):
                        ellIncRect = new Rect(minx, miny, maxx - minx, maxy - miny);

                        // Besides this return, ellAngle, ellNormRect and ellMinor are now set as
                        // side effects.
                        return ellIncRect;
                    }
                }
            }

            // Rect.Empty signals missing ellipse data or an eccentricity outside the accepted
            // range; callers then leave coords null.
            return ellIncRect;
        }

        /// <summary>
        /// Completes a property that has a successor: coords are derived from ellipse data if
        /// missing, both rectangles are completed from posAccess, and the range is then closed
        /// using the following property.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(RangeFormatDateTimePos follower, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (coords == null)
            {
                Rect ellEnclosing = determineCoordsFromEllipseParameters();

                // On Rect.Empty coords stays null, so IsValidGeom and IsValid report false for
                // this property later.
                if (ellEnclosing != Rect.Empty)
                {
                    coords = new ExtendSectionCoords(ellEnclosing);
                }
            }

            if (coords != null)
            {
                // Done before the range completion so that coordinates are filled in regardless of
                // how the range is closed.
                coords.CompleteCoordinates(posAccess);
            }

            if (ellNormRect != null)
            {
                ellNormRect.CompleteCoordinates(posAccess);
            }

            CompleteFromFollowerCalcAbsPositions(follower, posAccess, cutPosList);
        }

        /// <summary>
        /// Same completion as the successor variant, but for the last property, whose range is
        /// closed against the mask data's end of validity, which may be null.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(FormatDateTimeData last, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (coords == null)
            {
                Rect ellEnclosing = determineCoordsFromEllipseParameters();

                if (ellEnclosing != Rect.Empty)
                {
                    coords = new ExtendSectionCoords(ellEnclosing);
                }
            }

            if (coords != null)
            {
                coords.CompleteCoordinates(posAccess);
            }

            if (ellNormRect != null)
            {
                ellNormRect.CompleteCoordinates(posAccess);
            }

            CompleteUntilLastCalcAbsPositions(last, posAccess, cutPosList);
        }

        /// <summary>
        /// Replaces any earlier change list and returns it, so each call reflects only the
        /// comparison with cmpData; several changes such as geometry and order can be recorded
        /// together.
        /// </summary>
        internal InspectionParamGeometryChanges InsertChangesInComparisonTo(InspectionMaskProperties cmpData)
        {
            this.propertyChanges = new InspectionParamGeometryChanges();

            // Without a neighbour the property counts as inserted, and as inserted at the very
            // beginning when its range starts with the reel's start format.
            if (cmpData == null)
            {
                if (this.StartsWithReelStartFormat())
                {
                    this.propertyChanges.Add(InspectionParams.ParamGeometryChange.InsertedAtVeryBeginning);
                }
                else
                {
                    this.propertyChanges.Add(InspectionParams.ParamGeometryChange.Inserted);
                }
            }
            else
            {
                // The flags differ exactly when one is set and the other not; a sensitivity
                // assignment change is checked only when the flag is unchanged.
                if ((cmpData.noInspectFlag && !this.noInspectFlag) || (!cmpData.noInspectFlag && this.noInspectFlag))
                {
                    this.propertyChanges.Add(InspectionParams.ParamGeometryChange.NoInspectionFlagChanged);
                }
                else if (cmpData.sensSetId != this.sensSetId)
                {
                    this.propertyChanges.Add(InspectionParams.ParamGeometryChange.SensSettingAssignmentChanged);
                }

                // Geometry is compared only when the neighbour has coordinates; a neighbour
                // without coords never adds ChangedGeom.
                if (cmpData.coords != null)
                {
                    if (!cmpData.coords.Equals(this.coords))
                    {
                        this.propertyChanges.Add(InspectionParams.ParamGeometryChange.ChangedGeom);
                    }
                }

                if (cmpData.zorder != this.zorder)
                {
                    this.propertyChanges.Add(InspectionParams.ParamGeometryChange.ChangedOrder);
                }
            }

            return this.propertyChanges;
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("reporting root implementation missing"); // see derived class
        }
    }

    /// <summary>
    /// Mask data made from image-based properties: always of rectangle type, not standard, and
    /// valid up to the maximum length.
    /// </summary>
    [DataContract]
    public class InspectionMaskDataFromImg : InspectionMaskData
    {
        internal InspectionMaskDataFromImg(List<InspectionMaskProperties> props)
        {
            // props must not be null; null entries inside it are skipped.
            foreach (InspectionMaskProperties singleProp in props)
            {
                if (singleProp != null)
                {
                    allProperties.Add(singleProp); // store
                }
            }

            // The enum name string is stored so that the GeometryType getter maps it back to
            // Rectangle.
            this.geometryType = InspectionData.InspectionMaskType.Rectangle.ToString();
            this.isStandard = false;
            this.endOfValidity = null;     // null indicates: maximum length! 
        }
    }

    /// <summary>
    /// One set of mask properties of a given geometry type, ending at endOfValidity; it orders
    /// completion and change detection over its properties.
    /// </summary>
    [DataContract]
    public class InspectionMaskData
    {


        // data members:
        [DataMember]
        protected string geometryType;      /**< geometric shape is default for all MaskProperty - elements */
        [DataMember]
        protected bool isStandard;          /**< marks standard masking via web connection - not volatile */
        [DataMember]
        protected FormatDateTimeData endOfValidity; /**< marks end of property - means the end of the properties validity */
        [DataMember]
        protected List<InspectionMaskProperties> allProperties;

        protected InspectionMaskData()
        {
            allProperties = new List<InspectionMaskProperties>();
        }

        /// <summary>
        /// Shallow copy of the property list and end position; note that geometryType, isStandard
        /// and endOfValidity are copied only when src has a property list.
        /// </summary>
        protected InspectionMaskData(InspectionMaskData src)
            : this()
        {
            if (src != null)
            {
                if (src.allProperties != null)
                {
                    foreach (InspectionMaskProperties maskElemes in src.allProperties)
                    {
                        if (maskElemes != null)
                        {
                            allProperties.Add(maskElemes); // reference! >>>
                        }
                    }

                    this.geometryType = src.geometryType;
                    this.isStandard = src.isStandard;
                    this.endOfValidity = src.endOfValidity; // reference! >>>
                }
            }
        }

        // --- Getters and Setters ---

        [DataMember]
        public InspectionData.InspectionMaskType GeometryType
        {
            // Exact, case-sensitive match on the stored string; any other value, including null,
            // gives Undefined.
            get
            {
                if (geometryType == "Ellipse")
                {
                    return InspectionData.InspectionMaskType.Ellipse;
                }
                else if (geometryType == "Rectangle")
                {
                    return InspectionData.InspectionMaskType.Rectangle;
                }

                return InspectionData.InspectionMaskType.Undefined;
            }
            private set { /* for serialization */ }
        }

        [DataMember]
        public bool IsStandard
        {
            get { return isStandard; }
            private set { /* for serialization */ }
        }

        // --- Methods ---

        internal List<InspectionMaskProperties> GetAllProperties()
        {
            // Returns null for a missing or empty list, and otherwise a new list of only the valid
            // properties, which can itself be empty.
            List<InspectionMaskProperties> returnList = null;

            if (allProperties != null)
            {
                if (allProperties.Any())
                {
                    returnList = new List<InspectionMaskProperties>();

                    foreach (InspectionMaskProperties singleMaskProperty in allProperties)
                    {
                        if (singleMaskProperty.IsValid())
                        {
                            returnList.Add(singleMaskProperty);
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// True only when at least one property passes IsValid.
        /// </summary>
        internal bool IsValid()
        {
            List<InspectionMaskProperties> list = GetAllProperties();
            if (list != null) return list.Any();
            return false;
        }

        /// <summary>
        /// Forwards cut positions to each property through its inherited range logic.
        /// </summary>
        public void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (allProperties != null)
            {
                foreach (InspectionMaskProperties singleMaskProperty in allProperties)
                {
                    singleMaskProperty.UpdateAbsPositions(cutPosList);
                }
            }
        }

        /// <summary>
        /// Completes the end position first, then each property against its successor, then records
        /// the changes between neighbours. Reels no longer than 0.05 lose all properties.
        /// </summary>
        public void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (endOfValidity != null)
            {
                endOfValidity.CompleteAndCalcAbsPosition(posAccess, cutPosList);
            }

            if (allProperties != null)
            {
                double lastValidPos = 0.05; // 5cm before end -- MaskInfo generated after positions of minimum defect class reached

                // Example: a reel length of 0.03 fails this test and every property is removed; a
                // null posAccess leads there as well.
                if ((posAccess != null) && (posAccess.ReelLengthAllFormats > lastValidPos))
                {
                    // for every property:
                    InspectionMaskProperties propLast = null;

                    // For properties A, B, C: A is completed with B, then B with C, and C below
                    // with endOfValidity, so each property is completed one step late, when its
                    // successor is known.
                    foreach (InspectionMaskProperties singleMaskProperty in allProperties)
                    {
                        if (propLast != null) propLast.CompleteAndCalcAbsPosition(singleMaskProperty, posAccess, cutPosList);

                        propLast = singleMaskProperty;
                    }

                    if (propLast != null) propLast.CompleteAndCalcAbsPosition(this.endOfValidity, posAccess, cutPosList);

                    // Forward mode compares each property with the one before it; turn mode walks
                    // the list backwards, so for A, B, C it checks C against null, B against C and
                    // A against B.
                    if (posAccess.TurnDirectionMode == false)
                    {
                        InspectionMaskProperties assigSmaller = null;
                        foreach (InspectionMaskProperties singleMaskProperty in allProperties)
                        {
                            singleMaskProperty.InsertChangesInComparisonTo(assigSmaller);

                            assigSmaller = singleMaskProperty;
                        }
                    }
                    else
                    {
                        InspectionMaskProperties assigSmaller = null;

                        for (int i = (this.allProperties.Count - 1); i >= 0; i += -1)
                        {
                            this.allProperties[i].InsertChangesInComparisonTo(assigSmaller);

                            assigSmaller = this.allProperties[i];
                        }
                    }
                }
                else
                {
                    allProperties.Clear(); // no defect class done until last position: no masking
                }
            }
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("reporting root implementation missing"); // see derived class
        }
    }

    /// <summary>
    /// Plain display data for image masks: colour codes by key, the image location, and the count
    /// of newly assigned reference images.
    /// </summary>
    [DataContract]
    public class InspectionImageMaskDisplayData
    {
        [DataMember]
        public Dictionary<string, ushort[]> colours;
        [DataMember]
        public ImageLocData img;
        // How many reference images of the masks are new (AssignRefImgNew.allOld: none).
        [DataMember]
        public int NewRefImgs;

        /// <summary>
        /// Leaves all fields null or zero; img must be set before an
        /// InspectionMaskPropertiesFromImg is built from these masks.
        /// </summary>
        public InspectionImageMaskDisplayData()
        {
        }
    }

    /// <summary>
    /// Position range that carries the display data of its image masks.
    /// </summary>
    [DataContract]
    public class InspectionImageMasks : RangeFormatDateTimePos
    {
        // data members:
        [DataMember]
        protected InspectionImageMaskDisplayData imgMasksDisplay;

        protected InspectionImageMasks()
        {
            // Display data exists from construction, so ImgMasksDisplay is not null after this
            // constructor, while its img may still be null.
            imgMasksDisplay = new InspectionImageMaskDisplayData();
        }

        // --- Getters and Setters ---
        [DataMember]
        internal InspectionImageMaskDisplayData ImgMasksDisplay
        {
            get { return imgMasksDisplay; }
            private set { /* for serialization */ }
        }

        // --- Methods ---

        internal virtual ReportElement GetReportElem()
        {
            // Always throws; a derived class must override this to produce a report element.
            throw new ReelDataException("reporting root implementation missing"); // see derived class
        }
    }
}
