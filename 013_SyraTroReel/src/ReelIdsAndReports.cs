/*
 * Builds reel identifiers and assembles report trees for reel data. CustomerReelIdModeData turns
 * an external id into a reel id according to a mode parsed from text. ChildReelIdGenerator numbers
 * child ids below a parent as "parent.n". ReelDataReport holds ReelReports, and each ReelReport
 * holds SubProtReports copied from protocol data. GetReportDataElement walks this tree top-down:
 * each ReelReport merges its parts' statistics, times, settings and markers into sections, and
 * ReelDataReport then collects each reel's StatsReport and ProdReport into totals, so the
 * reel-level call must run before those properties are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    using System.IO;
    using System.Xml.Linq;
    using System.Text.RegularExpressions;
    using XReelProtocol;

    /// <summary>
    /// The DataContract serialises the three private fields marked DataMember, so mode, counter
    /// data and external id together are the persisted state of this object.
    /// </summary>
    [DataContract]
    public class CustomerReelIdModeData
    {
        [DataMember]
        private ReelIdMode mode;
        [DataMember]
        private ReelNbIdCalcData nbIdCalc;
        [DataMember]
        private string externalId;

        /// <summary>Konstruktor für eine neue CustomerReelIdModeData Instanz mit einem Modus aus der ReelIdMode Enumeration, der anderen Angaben werden intern erzeugt.</summary>
        ///  <param name="modeDesc">string Description von ReelIdMode</param>
        ///  <param name="extId">Der extern gelieferte Id Name</param>
        ///  <param name="start">Startwert für die Berechnung der Id</param>
        ///  <param name="counter">Startwert für den Counter</param>
        public CustomerReelIdModeData(string modeDesc, string extId, uint start, uint counter) : this(modeDesc)
        {
            // The chained constructor has already parsed the mode and set default counter data and
            // an empty external id; these two assignments replace those defaults with the given
            // start, counter and id.
            nbIdCalc = new ReelNbIdCalcData(start, counter);
             externalId = extId;
        }

        /// <summary>
        /// Enum.TryParse is called without ignoreCase, so the description must match a member name
        /// exactly. For example, "IdNbFromId" gives IdNbFromId and "idnbfromid" gives Undef; a
        /// numeric string such as "2" is also accepted and gives IdNbFromIdDeletedShift.
        /// </summary>
        public CustomerReelIdModeData(string modeDesc)
        {
            if (modeDesc == null  || modeDesc == "")
            {
                mode = ReelIdMode.Undef;
            }
            else if (!Enum.TryParse(modeDesc, out mode))
            {
                // On failure TryParse leaves mode at the enum's zero value, IdNbFromId, so the
                // explicit reset is what makes unknown text end up as Undef.
                mode = ReelIdMode.Undef;
            }

            nbIdCalc = new ReelNbIdCalcData();
            externalId = "";
        }

        /// <summary>
        /// The internal parameterless constructor goes through the empty-string path, giving Undef,
        /// default counter data and an empty external id.
        /// </summary>
        internal CustomerReelIdModeData() : this("")
        {
        }

        /// <summary>
        /// Undef is last and has the value 3, so it appears at the end of GetIdModeDescriptions and
        /// falls into the default branch of GetId.
        /// </summary>
        private enum ReelIdMode
        {
            IdNbFromId = 0,
              IdFormattedNbFromId,
              IdNbFromIdDeletedShift,
            Undef
        }

        /// <summary>
        /// Returns the names in value order, including "Undef"; each returned name parses back to
        /// its mode in the string constructor.
        /// </summary>
        public static string[] GetIdModeDescriptions()
        {
            return Enum.GetNames(typeof(ReelIdMode));
        }

        /// <summary>Abfrage ob wieder gezählt werden muss</summary>
        /// <returns>true wenn der Modus sortiert -> next</returns>
        public bool DoAutoShift()
        {
            // Only IdFormattedNbFromId gives true; every other mode, including Undef, gives false.
            return (mode == ReelIdMode.IdFormattedNbFromId) ? true : false;
        }
        public string GetModeName()
        {
            return mode.ToString();
        }

        /// <summary>Abfrage nach der der Rolle zugeordneten ID entsprechend dem Modus</summary>
        /// <returns>Der aus dem angelieferten String und den Zählern erstellte Id</returns>
        internal string GetId(string extId, List<string> deletedIds = null)
        {
            // id stays empty only until one of the branches below assigns it, and bNumEnd records
            // whether the trailing-digit path produced the result.
            string id = "";
            bool bNumEnd = false;
            string reelExt = null; 

            // The pattern matches the run of digits at the end of extId. For example, "AB0123"
            // matches at index 2 and reelExt becomes "0123", while "AB12X" has no match, so
            // reelExt stays null and the whole extId is returned. extId must not be null because
            // it is passed straight to Regex.Match.
            Match match = Regex.Match(extId, @"[\d]+$");
            if (match.Success)
            {
                if (match.Index < extId.Length)
                {
                    reelExt = extId.Substring(match.Index);
                }
            }

            if (reelExt != null)
            {
                bNumEnd = true;
                switch (mode)
                {
                    case ReelIdMode.IdNbFromId:
                        // The digit text is used as it stands, so leading zeros survive: "AB0123"
                        // gives "0123".
                        id = reelExt;
                        break;

                    case ReelIdMode.IdFormattedNbFromId:
                        // The formatted id comes from the counter data; when it returns null the
                        // raw trailing digits are used instead.
                        string pre = nbIdCalc.GetId(reelExt);
                        id = (pre == null) ? reelExt : pre;
                        break;

                    case ReelIdMode.IdNbFromIdDeletedShift:
                        uint intId;
                        // In this mode the number is lowered by how many deleted ids carry a
                        // smaller trailing number. It applies only if the digits fit a uint,
                        // deletedIds is non-null and non-empty, and the number is at least the
                        // count of deleted ids; otherwise control falls through to the raw digits.
                        if (uint.TryParse(reelExt, out intId) && deletedIds != null)
                        {
                            if (deletedIds.Any())
                            {
                                if (intId >= (uint)deletedIds.Count)
                                {
                                    List<uint> nums = new List<uint>();
                                    // Deleted ids without trailing digits, or whose digits
                                    // overflow a uint, are skipped and add nothing to the shift.
                                    foreach (string del in deletedIds)
                                    {
                                        string text = del;
                                        Match vmatch = Regex.Match(text, @"[\d]+$");
                                        if (vmatch.Success)
                                        {
                                            if (vmatch.Index < del.Length)
                                            {
                                                string  vreelExt = del.Substring(vmatch.Index);
                                                uint vreelNr;
                                                if(uint.TryParse(vreelExt, out vreelNr))
                                                {
                                                    nums.Add(vreelNr);
                                                }
                                             }
                                        }
                                    }

                                    nums.Sort();
                                    uint shift = 0;
                                    // Only numbers strictly below intId count, and duplicates
                                    // count each time. Worked example: reelExt "5" with deletedIds
                                    // "R2", "R4", "R7" gives a count of 3, which is not above 5;
                                    // nums is 2, 4, 7, shift is 2 and the id becomes "3".
                                    foreach (uint vreelNr in nums)
                                    {
                                        if (vreelNr < intId)
                                        {
                                            shift++;
                                        }
                                    }

                                    // The subtraction cannot wrap, because shift is at most
                                    // nums.Count, nums.Count is at most deletedIds.Count, and
                                    // intId is at least deletedIds.Count. The uint conversion
                                    // drops leading zeros, so "005" with no smaller deleted
                                    // numbers gives "5".
                                    intId = intId - shift;
                                    string idstring = intId.ToString();
                                    id = idstring;
                                    // This break leaves the switch, so the fallback assignment to
                                    // the raw digits below is reached only when a shift
                                    // precondition fails.
                                    break;
                                }
                            }
                        }

                        id = reelExt;
                        break;

                    // Undef reaches this branch; clearing bNumEnd makes the method return extId
                    // unchanged even when it ends in digits.
                    default:
                        bNumEnd = false;
                        break;
                }
            }

            if (!bNumEnd)
            {
                id = extId;
            }

            return id;
        }
    }


    /// <summary>
    /// Klasse steuert die Erzeugung von childId's.
    /// </summary>
    public class ChildReelIdGenerator
    {
        /// <summary>
        /// Holds the parent id and the most recently issued child id; each successful GetNextId
        /// call replaces lastId, so calls must be made in sequence on one instance.
        /// </summary>
        private string parentId;
        private string lastId;
        /// <summary>
        /// The value 1 serves both as the first child number and as the step added to the previous
        /// number.
        /// </summary>
        private const uint childStartId = 1;
        private const string childIdConnectString = ".";

        /// <summary>
        /// prevId may be null or empty to start numbering at the first child, or an earlier child
        /// id to continue after it.
        /// </summary>
        internal ChildReelIdGenerator(string parId, string prevId)
        {
            lastId = prevId;
            parentId = parId;
        }        

        /// <summary>
        /// Gibt mithilfe der Parent-rollenId, wenn keine zwischengespeicherte vorhanden ist, die erste aus, sonst die nachfolgende Id.
        /// </summary>
        internal string GetNextId()
        {
            string nextId = null;

            // Continuing from lastId requires it to be non-empty, different from the parent and to
            // contain the parent id somewhere; in every other case numbering restarts at the first
            // child, for example "R12.1".
            if (lastId != null &&
                lastId != "" &&
                lastId != parentId &&
                lastId.IndexOf(parentId) >= 0)
            {
                // rId is the index just past the parent id and the dot. For parent "R12" and
                // lastId "R12.3", rId is 4, the suffix "3" parses, and the result is "R12.4".
                int rId = parentId.Length + childIdConnectString.Length;
                // rId below the length ensures a non-empty suffix; "R12." gives rId 4 with length
                // 4, so no id is produced.
                if (rId >= childStartId && rId < lastId.Length)
                {
                    uint nb;
                    if (uint.TryParse(lastId.Substring(rId), out nb))
                    {
                        nextId = parentId + childIdConnectString + (nb + childStartId).ToString();
                        
                    }
                    // else : nicht Nummern ID -> macht keine Childerzeugung
                }
            }
            else
            {
                nextId = parentId + childIdConnectString + childStartId;

            }
            // When no id could be built, null is returned and lastId keeps its old value, so later
            // calls with the same lastId also return null.
            if (nextId != null)
            {
                lastId = nextId;
            }
            return nextId;
        }
    }

    /// <summary>
    /// Flags for a whole-reel-data report. The base class receives statistics when statistics or
    /// allStatistics is set, and production when production, allProduction or allStatistics is set.
    /// For example, allStatistics alone turns on Statistics, Production, AllStatistics and
    /// AllProduction.
    /// </summary>
    public class ReelDataReportContentConfiguration : ReelReportContentConfiguration
    {
        public ReelDataReportContentConfiguration(bool refImage, bool allStatistics, bool allProduction, bool statistics, bool production, bool map, bool settings, bool marker, bool details)
            : base(statistics || allStatistics, production || allProduction || allStatistics, map, settings, marker, details)
        {
            RefImage = refImage;
            AllStatistics = allStatistics;
            AllProduction = allProduction || allStatistics;
        }


        public bool RefImage { get; set; }
        public bool AllStatistics { get; set; }
        public bool AllProduction { get; set; }
    }
    public class ReelReportContentConfiguration
    {
        /// <summary>
        /// Production is forced on whenever statistics is requested. Because the properties are
        /// settable, these rules hold only for values set through the constructor.
        /// </summary>
        public ReelReportContentConfiguration(bool statistics, bool production, bool map, bool settings, bool marker, bool details)
        {
            Statistics = statistics;
            Production = production || statistics;
            Map = map;
            Settings = settings;
            Marker = marker;
            Details = details;
        }
        public bool Statistics { get; set; }
        public bool Production { get; set; }
        public bool Map { get; set; }
        public bool Settings { get; set; }
        public bool Marker { get; set; }
        public bool Details { get; set; }
    }
    public class ReelDataReport
    {
        private string reelDataId;
        private string user;
        private string referenceImageName;
        private OrderData orderInfo;
        private List<ReelReport> reelReportElements ;//each child equal to reel, each child of reels equal to protocol

        /// <summary>
        /// The reference image name is kept only if the file exists when the report is constructed,
        /// and each backslash is doubled, so a\b.png becomes a\\b.png. Otherwise the name stays
        /// null and no ReferenceImage element is written.
        /// </summary>
        internal ReelDataReport(string id, string userName, OrderData order, string refImgName)
        {
            reelReportElements = new List<ReelReport>();
            reelDataId = id;
            user = userName;
            orderInfo = order;
            if (refImgName != null)
            {
                if (File.Exists(refImgName))
                {
                    referenceImageName = refImgName.Replace(@"\", @"\\");
                }
            }
        }
        public string Id
        {
            get
            {
                return reelDataId;
            }
        }
        /// <summary>
        /// Returns the internal list itself, so additions or removals by a caller change what the
        /// report contains.
        /// </summary>
        public List<ReelReport> ProtReportElements
        {
            get
            {
                return reelReportElements;
            }
        }

        /// <summary>
        /// Returns null when there are no reels. Otherwise it builds a ReelData element with id,
        /// creation time, user, the first reel's geometry and order data, then one element per
        /// reel, and finally the cross-reel statistics and production summaries, which are added
        /// with AddFirst after all reels have been processed.
        /// </summary>
        public ReportElement GetReportDataElement(ReelDataReportContentConfiguration contentConfiguration)
        {
            ReportElement retVal = null;

            if (reelReportElements != null)
            {
                if (reelReportElements.Any())
                {

                    retVal = new ReportElement("ReelData");
                    retVal.SetAttributeValue("ReelDataId", reelDataId);

                    // The time attributes record the local time at which the report element is
                    // built, not a production time.
                    XDateTimeData xDateTime = new XDateTimeData();
                    xDateTime.SetToLocalCurrent();
                    xDateTime.SetAttributes(retVal);

                    retVal.SetAttributeValue("TecUser", user);

                    if (reelReportElements != null)
                    {
                        if (reelReportElements.Count > 0)
                        {
                            // Width and lane counts come from the first reel, which in turn takes
                            // them from its first part; a reel with no parts reports 0 for all
                            // three.
                            retVal.SetAttributeValue("ReelWidth", reelReportElements[0].Width);
                            retVal.SetAttributeValue("NbLanes", reelReportElements[0].NbLanes);
                            retVal.SetAttributeValue("NbAllLanes", reelReportElements[0].NbAllLanes);
                        }
                    }

                    XOrderData order = new XOrderData("OrderData", orderInfo);
                    retVal.Add(order.GetReportElem());

                    if (contentConfiguration.RefImage && referenceImageName != null)
                    {
                        if (referenceImageName != "")
                        {
                            var refImageElem = new XElement("ReferenceImage");
                            refImageElem.SetValue(referenceImageName);
                            retVal.Add(new ReportElement(refImageElem));
                        }
                    }
                    // These lists exist only when the matching flag is set; a null list is what
                    // makes the loop skip collection.
                    List<StatisticsReport> allStats = null;
                    if (contentConfiguration.AllStatistics)
                    {
                        allStats = new List<StatisticsReport>();
                    }

                    List<ProductionReport> allProds = null;
                    if (contentConfiguration.AllProduction)
                    {
                        allProds = new List<ProductionReport>();
                    }

                    foreach (ReelReport reelData in reelReportElements)
                    {
                        // This call must come before StatsReport and ProdReport are read, because
                        // the reel sets those fields while building its element; read earlier,
                        // they would be null or left over from a previous call.
                        retVal.Add(reelData.GetReportDataElement(contentConfiguration));

                        if (allStats != null)
                        {
                            if (reelData.StatsReport != null)
                            {
                                // A reel sets StatsReport only when its configuration has
                                // Statistics on, which the derived constructor ensures whenever
                                // AllStatistics is set.
                                allStats.Add(reelData.StatsReport);
                            }
                        }

                        if (allProds != null)
                        {
                            if (reelData.ProdReport != null)
                            {
                                allProds.Add(reelData.ProdReport);
                            }
                        }
                    }

                    if (contentConfiguration.AllStatistics)
                    {
                        // The per-reel statistics reports gathered in the loop are passed together
                        // to build one statistics element for the whole reel data.
                        StatisticsReport report = new StatisticsReport(allStats);
                        retVal.AddFirst(report.ReportElem);
                    }

                    if (contentConfiguration.AllProduction)
                    {
                        // The list constructor sums the lengths and uses of all reels and spans
                        // their production times, and it writes no operator or step.
                        ProductionReport prod = new ProductionReport(allProds);
                        retVal.AddFirst(prod.ReportElem);

                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Reels appear in the report in the order they are added here.
        /// </summary>
        internal void Add(ReelReport newElem)
        {
            reelReportElements.Add(newElem);
        }

    }


    public class ReelReport
    {
        private string reelBcId;
        private string printId;
        private List<SubProtReport> protReportElements;
        /// <summary>
        /// turnImagesFlagValid is false until the first non-null part is added; from then on
        /// turnImages keeps that first part's turn direction and later parts do not change it.
        /// </summary>
        private bool turnImagesFlagValid;
        private bool turnImages;
        private ProcessStepOp processStep;

        //Ergebnisse
        private StatisticsReport statsReport;
        /// <summary>
        /// statsReport and prodReport are set only inside GetReportDataElement, so they stay null
        /// until that method runs with the matching flags.
        /// </summary>
        private ProductionReport prodReport;


        internal ReelReport(string bcId, string pId, ProcessStepOp lastStep)
        {
            protReportElements = new List<SubProtReport>();
            reelBcId = bcId;
            printId = pId;
            turnImagesFlagValid = turnImages = false;
            processStep = lastStep;

        }
        public StatisticsReport StatsReport
        {
            get
            {
                return statsReport;
            }
        }
        public ProductionReport ProdReport
        {
            get
            {
                return prodReport;
            }
        }

        /// <summary>
        /// Width, NbLanes and NbAllLanes all come from the first part only and are 0 when there are
        /// no parts.
        /// </summary>
        public double Width
        {
            get
            {
                if (protReportElements != null)
                {
                    if (protReportElements.Count > 0)
                    {
                        return protReportElements[0].Width;
                    }
                }
                return 0;
            }
        }

        public int NbLanes
        {
            get
            {
                if (protReportElements != null)
                {
                    if (protReportElements.Count > 0)
                    {
                        return protReportElements[0].NbLanes;
                    }
                }
                return 0;
            }
        }

        public int NbAllLanes
        {
            get
            {
                if (protReportElements != null)
                {
                    if (protReportElements.Count > 0)
                    {
                        return protReportElements[0].NbAllLanes;
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Builds a Reel element. The loop merges every part into running totals and collections
        /// according to the flags, then the summary sections are added with AddFirst in the order
        /// markers, map/details, settings, statistics, production.
        /// </summary>
        internal ReportElement GetReportDataElement(ReelReportContentConfiguration contentConfiguration)
        {
            ReportElement retVal = null;
            if (protReportElements != null)
            {
                retVal = new ReportElement("Reel");
                retVal.SetAttributeValue("ReelId", printId);

                if (reelBcId != null)
                {
                    if (reelBcId != "")
                    {
                        retVal.SetAttributeValue("ReelBcId", reelBcId);
                    }
                }

                if (turnImagesFlagValid)
                {
                    retVal.SetAttributeValue("TurnDirection", turnImages);
                }
                ReelStatistics total = null;
                DateTimeData start = null;
                DateTimeData end = null;
                double startPos = 1000000; //mm set from all parts is the global min value
                double endPos = 0;
                InspectionParamGeometriesRanges summarizedParams = null;
                List<SyncMarkerData> summarizedMarkers = null;
                SampleInspectionData summarizedInspData = null;

                foreach (SubProtReport protReport in protReportElements)
                {
                    // One ReelStatistics object accumulates every part's statistics whenever any
                    // section that needs totals is requested; it stays null if no such flag is
                    // set.
                    if (contentConfiguration.Statistics || contentConfiguration.Production || contentConfiguration.Map || contentConfiguration.Details)
                    {
                        if (total == null)
                        {
                            total = new ReelStatistics();
                        }
                        total.Add(protReport.ProtStatistics);
                    }

                    if (contentConfiguration.Details)
                    {
                        retVal.Add(protReport.ProtReportRootElement);
                    }

                    if (contentConfiguration.Production)
                    {
                        // The first part sets both times, and later parts widen the range through
                        // NewerOrAtTimeThan. For example, parts 08:00–09:00 and 07:30–08:45 give
                        // 07:30–09:00.
                        if (start == null || end == null)
                        {
                            start = protReport.ProductionStart;
                            end = protReport.ProductionEnd;
                        }
                        else
                        {
                            if (start.NewerOrAtTimeThan(protReport.ProductionStart))
                            {
                                start = protReport.ProductionStart;
                            }
                            if (protReport.ProductionEnd.NewerOrAtTimeThan(end))
                            {
                                end = protReport.ProductionEnd;
                            }
                        }

                        if (startPos > protReport.ProductionPosStart)
                        {
                            startPos = protReport.ProductionPosStart;
                        }

                        if (endPos < protReport.ProductionPosEnd)
                        {
                            endPos = protReport.ProductionPosEnd;
                        }
                    }

                    // Inspection parameters of all parts are appended into one fresh object, so no
                    // part's own parameter object receives the others' entries.
                    if (contentConfiguration.Settings)
                    {
                        if (protReport.TcParams != null)
                        {
                            if (summarizedParams == null)
                            {
                                summarizedParams = new InspectionParamGeometriesRanges();

                            }
                            summarizedParams.AddRange(protReport.TcParams);
                        }
                    }

                    if (contentConfiguration.Settings)
                    {
                        if (protReport.SampleData != null)
                        {
                            if (summarizedInspData == null)
                            {
                                // A new object sums the parts, so no part's own sample data gets
                                // changed.
                                summarizedInspData = new SampleInspectionData();

                            }
                            summarizedInspData.Add(protReport.SampleData);
                        }
                    }

                    // Markers are concatenated in part order; null or empty lists are skipped, so
                    // summarizedMarkers stays null when no part has markers.
                    if (contentConfiguration.Marker)
                    {
                        if (protReport.MarkerData != null)
                        {
                            if (protReport.MarkerData.Any())
                            {
                                if (summarizedMarkers == null)
                                {
                                    summarizedMarkers = new List<SyncMarkerData>();
                                }
                                summarizedMarkers.AddRange(protReport.MarkerData);
                            }
                        }
                    }
                }

                if (contentConfiguration.Marker)
                {
                    // The marker report is built even from a null list, but its element is added
                    // only when one was produced.
                    MarkerReport markerReport = new MarkerReport(summarizedMarkers);
                    if (markerReport.ReportElem != null)
                    {
                        retVal.AddFirst(markerReport.ReportElem); ;
                    }
                }

                if (contentConfiguration.Map || contentConfiguration.Details)
                {
                    // Map and details share one report built from the summed statistics; the two
                    // flags tell it which parts to include.
                    MeasDetailsReport mapReport = new MeasDetailsReport(total, contentConfiguration.Map, contentConfiguration.Details);
                    retVal.AddFirst(mapReport.ReportElem); ;
                }

                if (contentConfiguration.Settings)
                {
                    // Both merged inputs may be null when no part supplied parameters or sample
                    // data.
                    InspectionParamsReport paramReport = new InspectionParamsReport(summarizedParams, summarizedInspData);
                    retVal.AddFirst(paramReport.ReportElem);
                }

                if (contentConfiguration.Statistics)
                {
                    // The field keeps this report so ReelDataReport can read it through
                    // StatsReport after this call.
                    statsReport = new StatisticsReport(total);
                    retVal.AddFirst(statsReport.ReportElem);
                }

                if (contentConfiguration.Production)
                {
                    // The arguments are the current reel length, the total length from
                    // GetTotalLength(true) and the value of GetTotalLength(false) cast to uint,
                    // which drops any fractional part. The result is also kept in prodReport for
                    // ReelDataReport.
                    prodReport = new ProductionReport(start, end, total.GetCurrReelLength(), total.GetTotalLength(true), (uint)total.GetTotalLength(false), processStep);
                    retVal.AddFirst(prodReport.ReportElem);
                }
            }
            return retVal;
        }
        /// <summary>
        /// The first non-null part sets the turn direction; every element is appended whether or
        /// not it is null.
        /// </summary>
        internal void Add(SubProtReport newElem)
        {
            if (!turnImagesFlagValid)
            {
                if (newElem != null)
                {
                    turnImages = newElem.TurnImages;
                    turnImagesFlagValid = true;
                }
            }
            protReportElements.Add(newElem);
        }

    }

    /// <summary>
    /// Copies the values of one protocol data object at construction time, so later changes made
    /// through that object are not reflected here; a null input leaves every field at its default
    /// (null, 0 or false).
    /// </summary>
    public class SubProtReport
    {
        private ReportElement protReportRootElement;
        private ProtStatistics protStatistics;
        private DateTimeData productionStart;
        private DateTimeData productionEnd;
        private double productionPosStart;
        private double productionPosEnd;
        private string id;
        private InspectionParamGeometriesRanges tcParams;
        private List<SyncMarkerData> markerData;
        private SampleInspectionData sampleData;
        private bool turnImages;
        private double width;
        private int nbLanes;
        private int nbAllLanes;
        internal SubProtReport(ReelProtocolData reel)
        {
            if (reel != null)
            {
                protStatistics = reel.GetStatistics();
                // Besides the report element, this call returns the part's id, width and lane
                // counts through the out parameters.
                protReportRootElement = reel.GetReportElem(out id, out width, out nbLanes, out nbAllLanes);
                productionStart = reel.ProductionTime.Start;
                productionEnd = reel.ProductionTime.End;
                productionPosStart = reel.FirstValidReelPos;
                productionPosEnd = reel.LastValidReelPos;
                sampleData = reel.GetSampleInspectionData();
                tcParams = reel.GetInspectionParams();
                markerData = reel.GetMarkers();
                turnImages = reel.TurnDirection;
            }
        }
        internal ReportElement ProtReportRootElement
        {
            get
            {
                return protReportRootElement;
            }
        }

        internal ProtStatistics ProtStatistics
        {
            get
            {
                return protStatistics;
            }
        }

        internal DateTimeData ProductionStart
        {
            get
            {
                return productionStart;
            }
        }

        internal DateTimeData ProductionEnd
        {
            get
            {
                return productionEnd;
            }
        }

        internal double ProductionPosStart
        {
            get
            {
                return productionPosStart;
            }
        }

        internal double ProductionPosEnd
        {
            get
            {
                return productionPosEnd;
            }
        }
        internal InspectionParamGeometriesRanges TcParams
        {
            get
            {
                return tcParams;
            }
        }
        internal List<SyncMarkerData> MarkerData
        {
            get
            {
                return markerData;
            }
        }
        internal SampleInspectionData SampleData
        {
            get
            {
                return sampleData;
            }
        }
        internal string Id
        {
            get
            {
                return id;
            }
        }
        internal bool TurnImages
        {
            get
            {
                return turnImages;
            }
        }
        internal double Width
        {
            get
            {
                return width;
            }
        }
        internal int NbLanes
        {
            get
            {
                return nbLanes;
            }
        }
        internal int NbAllLanes
        {
            get
            {
                return nbAllLanes;
            }
        }
    }




    public class ProductionReport
    {
        private ProductionTimeReport timeReport;
        private double productionLen;
        private double mProductionLen;
        private double ftProductionLen;
        private double allProductionLen;
        private uint uses;
        private ProcessStepOp step;

        private ReportElement reportElem;

        internal ProductionReport(DateTimeData prodStart, DateTimeData prodEnd, double prodLen, double allProdLen, uint allProdUses, ProcessStepOp lastStep)
        {

            // Lengths arrive in millimetres; 1000 mm make a metre and 304.8 mm a foot. For
            // example, 12345 mm gives 12.345 m and 40.502 ft after rounding to three decimals,
            // with midpoint values rounded away from zero.
            const double mmtoMeterFaktor = 1000.0;
            const double mmtoFtFaktor = 304.8;

            productionLen = prodLen;
            mProductionLen = Math.Round(prodLen / mmtoMeterFaktor, 3, MidpointRounding.AwayFromZero);
            ftProductionLen = Math.Round(prodLen / mmtoFtFaktor, 3, MidpointRounding.AwayFromZero);
            allProductionLen = allProdLen;
            uses = allProdUses;
            step = lastStep;
            timeReport = new ProductionTimeReport(prodStart, prodEnd);
            Write();
        }

        /// <summary>
        /// Sums each field across the given reports, including the already-rounded metre and foot
        /// values, so the summary's metre and foot figures are sums of rounded parts rather than a
        /// rounding of the summed millimetres. A null list leaves reportElem null.
        /// </summary>
        internal ProductionReport(List<ProductionReport> prodReports)
        {
            if (prodReports != null)
            {
                List<ProductionTimeReport> repTime = new List<ProductionTimeReport>();
                foreach (ProductionReport prod in prodReports)
                {
                    productionLen += prod.productionLen;
                    mProductionLen += prod.mProductionLen;
                    ftProductionLen += prod.ftProductionLen;
                    allProductionLen +=prod.allProductionLen;
                    uses += prod.uses;
                    if (prod.timeReport != null)
                    {
                        repTime.Add(prod.timeReport);
                    }
                }

                // Only non-null time reports are passed on, and the combined report spans the
                // earliest start and latest end among them.
                timeReport = new ProductionTimeReport(repTime);
                step = null;
                Write();
            }
        }
        internal ReportElement ReportElem
        {
            get
            {
                return reportElem;
            }
        }

        /// <summary>
        /// Both GlobalProdUses and ProdUses are written from the same uses field, and Operator and
        /// DoneStep appear only when a process step was given. timeReport must already be set
        /// because its element is appended last.
        /// </summary>
        private void Write()
        {
            reportElem = new ReportElement("Production");
            reportElem.SetAttributeValue("LengthMM", productionLen);
            reportElem.SetAttributeValue("LengthM", mProductionLen);
            reportElem.SetAttributeValue("LengthFt", ftProductionLen);
            reportElem.SetAttributeValue("GlobalProdUses", uses);
            reportElem.SetAttributeValue("GlobalProdMM", allProductionLen);
            reportElem.SetAttributeValue("ProdUses", uses);
            if (step != null)
            {
                reportElem.SetAttributeValue("Operator", step.Operator);
                reportElem.SetAttributeValue("DoneStep", step.StepId);
            }
            reportElem.Add(timeReport.ReportElem);
        }
    }


    /// <summary>
    /// Holds a production start and end and writes them as a ProdTime element; the element is built
    /// in the constructor, so it reflects the times at construction.
    /// </summary>
    public class ProductionTimeReport
    {
     private ReportElement reportElem;
        private DateTimeData start;
        private DateTimeData end;

        internal ProductionTimeReport(DateTimeData prodStart, DateTimeData prodEnd)
        {
            start = prodStart;
            end = prodEnd;
            Write();
        }

        /// <summary>
        /// Merges several time reports into one range. A null list leaves both times and the
        /// element null.
        /// </summary>
        internal ProductionTimeReport(List<ProductionTimeReport> prodTimeReports)
        {
            if (prodTimeReports != null)
            {
                foreach (ProductionTimeReport time in prodTimeReports)
                {
                    // The null checks let the first entry seed both ends; later entries replace
                    // the start when the current one is newer or equal and replace the end when
                    // theirs is newer or equal, keeping the earliest start and latest end.
                    if (start == null || start.NewerOrAtTimeThan(time.start))
                    {
                        start = time.start;
                    }

                    if (end == null || time.end.NewerOrAtTimeThan(end))
                    {
                        end = time.end;
                    }
                }
                Write();
            }
        }
        internal ReportElement ReportElem
        {
            get
            {
                return reportElem;
            }
        }

        /// <summary>
        /// ProdTime receives a Start child and then an End child, each carrying the date and time
        /// attributes written by XDateTimeData.
        /// </summary>
        private void Write()
        {
            reportElem = new ReportElement("ProdTime");

            var startNode = new ReportElement("Start");
            XDateTimeData startTime = new XDateTimeData(start);
            startTime.SetAttributes(startNode);
            reportElem.Add(startNode);

            var endNode = new ReportElement("End");
            XDateTimeData endTime = new XDateTimeData (end);
            endTime.SetAttributes(endNode);
            reportElem.Add(endNode);
        }
    }
}
