namespace SyraTro.Reel
{
    // XML element and attribute names of the reel, order and report protocol files. Each value is
    // the plain text its identifier names; where code elsewhere names the same element by a literal,
    // that literal is used, so writer and reader agree.

    /// <summary>Root child elements and root attributes of a reel protocol file.</summary>
    internal static class ReelProtocolFileNames
    {
        internal const string VersionAttrName = "version";
        internal const string SourceSystemAttrName = "sourceSystem";
        internal const string OrderDataRootElementName = "order-data";
        internal const string ProdDataRootElementName = "production-data";
        internal const string SubProtRootElementName = "subprot-set";
        internal const string InspectRootElementName = "inspection-data";
        internal const string SyncRootElementName = "synch-data";
        internal const string UsesDescRootElementName = "uses-lanes-desc";
        internal const string EditRootElementName = "defects-edit";
        internal const string WinderRootElementName = "winder";
        internal const string MacuDataRootElementName = "defect-system-macu";
        internal const string DefInspectionRootElementName = "defects-inspection";
        internal const string SporadicInspectionRootElementName = "spo-defects-inspection";
        internal const string SporadicInspectionRootLongName = "sporadic-defects-inspection";
    }

    /// <summary>Root element and attributes of a report file.</summary>
    internal static class ReportFilesNames
    {
        internal const string MainReportRootElementName = "report";
        internal const string IdAttrName = "id";
        internal const string VersionAttrName = ReelProtocolFileNames.VersionAttrName;
        internal const string SourceSystemAttrName = ReelProtocolFileNames.SourceSystemAttrName;
    }

    /// <summary>Elements of a sub-protocol file and of a sub-protocol set.</summary>
    internal static class XReelNames
    {
        internal const string protSetElemNameValue = "subProtocol";
        internal const string protIdKey = "id";
        internal const string orderInfoRootElemNameValue = ReelProtocolFileNames.OrderDataRootElementName;
        internal const string prodInfoRootElemNameValue = ReelProtocolFileNames.ProdDataRootElementName;
        internal const string inspectAndDefectRootElemNameValue = ReelProtocolFileNames.InspectRootElementName;
        internal const string spradicInspectAndDefectRootElemNameValue = ReelProtocolFileNames.SporadicInspectionRootLongName;
        internal const string sporDefectRootElemNameValue = ReelProtocolFileNames.SporadicInspectionRootElementName;
        internal const string orderUseDescriptionSetsElemNameValue = ReelProtocolFileNames.UsesDescRootElementName;
    }

    /// <summary>Sub-protocol ranges and synchronisation markers.</summary>
    internal static class YdXElemAttrNames
    {
        internal const string SubProtRangeAttr = "SubProtRange";
        internal const string nbLanesAttr = "nbLanes";
        internal const string pmsRangeFormatStartElementName = Constants.ElemStartPos;
        internal const string pmsRangeFormatEndElementName = Constants.ElemEndPos;
        internal const string pmsSubProtSetElementName = ReelProtocolFileNames.SubProtRootElementName;
        internal const string pmsMarkersDefElementName = "MarkersDef";
        internal const string pmsMarkerInfoElementName = "MarkerInfo";
        internal const string pmsMarkerElementName = "Marker";
        internal const string pmsMarkerIdAttrOldName = "markerId";
        internal const string pmsMarkerStatusAttrOldName = "markerStatus";
        internal const string markerTypeAttr = "type";
        internal const string markerContentAttr = "content";
        internal const string markerReasonAttr = "reason";
        internal const string markerStatusAttr = "status";
        internal const string markerCoordsAttr = "coords";
        internal const string markerImageScreenSectionElementName = "markerImageScreenSection";
    }

    /// <summary>Lane and use descriptions.</summary>
    internal static class CommonXReelStructure
    {
        internal const string idAtt = "id";
        internal const string coordsAtt = "coords";
        internal const string laneDefEl = "laneDef";
        internal const string laneBoundAttr = "laneBound";
        internal const string laneMemberList = "laneMemberList";
        internal const string useDefEl = "useDef";
        internal const string useStatusEl = "useStatus";
        internal const string usesGridHeaderEl = "usesGridHeader";
        internal const string gridLeftHeaderAtt = "gridLeftHeader";
        internal const string gridRightHeaderAtt = "gridRightHeader";
        internal const string gridTopHeaderAtt = "gridTopHeader";
        internal const string gridBottomHeaderAtt = "gridBottomHeader";
        internal const string defectGridEl = "defectGrid";
        internal const string gridNbXAtt = "gridNbX";
        internal const string gridNbYAtt = "gridNbY";
        internal const string gridOffsetXAtt = "gridOffsetX";
        internal const string gridOffsetYAtt = "gridOffsetY";
    }

    /// <summary>Defects, their edit and winder entries.</summary>
    internal static class RPCons
    {
        internal const string AbsPos = "AbsPos";
        internal const string RefIdDLOAbsPos = AbsPos;
        internal const string absOfMyDefectAbsLocInfo = AbsPos;
        internal const string WinderStatus = "WinderStatus";
        internal const string UId = "UId";
        internal const string sep_Id = ",";
        internal const string myDefectClassInfo = "DefectClassInfo";
        internal const string myDefectImageInfo = "DefectImageInfo";
        internal const string myDefectAbsLocInfo = "DefectAbsLocInfo";
        internal const string DefEditInfo = "defect_status_edit";
        internal const string graDefWinderInfo = "DefWinderInfo";
        internal const string graDefLocDetails = "DefLocDetails";
        internal const string graPolygonLocation = "PolygonLocation";
    }

    /// <summary>Defect groups and hundred percent inspection status.</summary>
    internal static class ReelNames
    {
        internal const string IdAtrName = "id";
        internal const string defectElName = "defect";
        internal const string defectGroupElName = "defectGroup";
        internal const string editInfoElName = RPCons.DefEditInfo;
        internal const string winderInfoElName = RPCons.graDefWinderInfo;
        internal const string isiIdAtrName = "isiId";
        internal const string reaativ = "reason";
    }

    internal static class DefectDataXML
    {
        internal const string xDefPos = RPCons.AbsPos;
        internal const string xDefectLocation = RPCons.myDefectAbsLocInfo;
        internal const string xUseAreaId = "useAreaId";
    }

    internal static class xAttribute
    {
        internal const string defectStatus = "defectStatus";
    }

    internal static class xElement
    {
        internal const string defectIdEditElementName = RPCons.DefEditInfo;
    }

    /// <summary>Maculature areas and date/time attributes.</summary>
    internal static class Constants
    {
        internal const string ElemMacuArea = "MacuArea";
        internal const string AttrIdAreaId = "Id";
        internal const string ElemSubProt = "SubProt";
        internal const string ElemStatus = "Status";
        internal const string ElemImage = "Image";
        /// <summary>Start and end elements of every position range (written by XRangeFormatDateTimePos).</summary>
        internal const string ElemStartPos = "StartPos";
        internal const string ElemEndPos = "EndPos";
        internal const string ElemComment = "Comment";
        internal const string AttrDate = "Date";
        internal const string AttrTime = "Time";
        internal const bool ExpectTimeInDateTime = true;
        internal const bool ExpectDateInDateTime = true;
        internal const bool ExpectPos = true;
        /// <summary>Origins of a cut pattern: [0] the default pattern, [3] one set by the operator.</summary>
        internal static readonly string[] ReelCuttingIdModes = { "Default", "Order", "Reel", "Operator" };
    }

    internal static class DataKeys
    {
        internal const string XmlElement = "XmlElement";
    }

    /// <summary>Order protocol reel definitions and cut patterns.</summary>
    internal static class XReelName
    {
        internal const string RLAllLenAttrib = "AllLen";
        internal const string RLActiveLenAttrib = "ActiveLen";
        internal const string RLInactiveLenAttrib = "InactiveLen";
        internal const string RLNbLanesAttrib = "NbLanes";
        internal const string RImg = "Img";
        internal const string RImgIdAttrib = "ImgId";
        internal const string RSubImgIdAttrib = "SubImgId";
        internal const string RCutID = "CutID";
        internal const string RCutPattern = "CutPattern";
        internal const string RCutPattId = "CutPattId";
        internal const string RCuts = "Cuts";
        internal const string ROriginAttrib = "Origin";
        internal const string ROrigin = ROriginAttrib;
        internal const string RCutIdModeAttrib = "CutIdMode";
        /// <summary>The mode read when a pattern names none: the customer id mode of an empty description.</summary>
        internal const string RCutIdModeDefaultVal = "Undef";
        internal const string RCutLenDemandAttrib = "CutLenDemand";
        internal const string RCutStepIdsToApply = "CutStepIdsToApply";
        internal const string RMarkerDefClass = "MarkerDefClass";
        internal const string RVisColor = "VisColor";
        internal const string RMarkerType = "MarkerType";
        internal const string RActivateStatus = "ActivateStatus";
    }

    internal static class StepData
    {
        internal const string STEP_NAME_ATT = "stepName";
    }

    /// <summary>Print length (RLM) and SIS module data.</summary>
    internal static class XReelTags
    {
        internal const string ID = "ID";
        internal const string STATUS = "STATUS";
        internal const string PARAMETERS = "PARAMETERS";
        internal const string PARAMETER_VALID = "PARAMETER_VALID";
        internal const string POSES = "POSES";
        internal const string POSE = "POSE";
        internal const string REF_IMGS = "REF_IMGS";
        internal const string MEASURES = "MEASURES";
        internal const string MEASURE = "MEASURE";
        internal const string LENGTH = "LENGTH";
        internal const string SPEED = "SPEED";
        internal const string NOMINAL_LENGTH = "NOMINAL_LENGTH";
        internal const string REL_ERROR_SHRINK = "REL_ERROR_SHRINK";
        internal const string REL_ERROR_EXPAND = "REL_ERROR_EXPAND";
        internal const string REL_WARNING_SHRINK = "REL_WARNING_SHRINK";
        internal const string REL_WARNING_EXPAND = "REL_WARNING_EXPAND";
    }

    /// <summary>Inspection masks and sensitivity sets.</summary>
    internal static class XReelTag
    {
        internal const string ID = XReelTags.ID;
        internal const string MASKINFO = "MASKINFO";
        internal const string IMGMASKS = "IMGMASKS";
        internal const string ISSTANDARD = "ISSTANDARD";
        internal const string GEOMTYPE = "GEOMTYPE";
        internal const string VALID = "VALID";
        internal const string PROPERTYGEOMETRY = "PROPERTYGEOMETRY";
        internal const string COORDS = "COORDS";
        internal const string ELLCENTER = "ELLCENTER";
        internal const string ELLMAJOR = "ELLMAJOR";
        internal const string ELLECCENTRIC = "ELLECCENTRIC";
        internal const string SENSIDREF = "SENSIDREF";
        internal const string NOINSPECT = "NOINSPECT";
        internal const string ZORDER = "ZORDER";
        internal const string UNITSYSTEM = "UNITSYSTEM";
        internal const string SENSSET = "SENSSET";
        internal const string COLORS = "COLORS";
        internal const string COLOUR = "COLOUR";
        internal const string COLOURREF = "COLOURREF";
    }

    /// <summary>Names of mask entities in messages.</summary>
    internal static class EntityType
    {
        internal const string MASK = "Mask";
        internal const string PROPERTY_GEOMETRY_PREFIX = "PropertyGeometry.";
        internal const string PROPERTY_GEOMETRY_POSTFIX = ".PropertyGeometry";
    }

    /// <summary>Elements of the defects edit and winder protocols; the member name is the element name.</summary>
    internal enum protIds
    {
        editSessionsElement,
        useAreaDescElement,
        useAreaSetsStatusElement,
        winderTurnElement
    }

    /// <summary>Elements of the order and format data; the member name is the element name.</summary>
    internal enum ProtocolElementIds
    {
        jobDataElement,
        formatLengthUnit,
        formatLength,
        formatWidth,
        lanesElements,
        usesInFormatDescElement
    }

    /// <summary>Attributes of the order and job data; the member name is the attribute name.</summary>
    internal enum ProtocolAttributeIds
    {
        number,
        statusType,
        jobCustomer,
        jobName
    }
}

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>Names used under Reel.* by the X classes.</summary>
    internal static class Reel
    {
        internal const string mandatoryElsMessage = "mandatory elements missing";

        internal static class Validation
        {
            /// <summary>Format, position, section and polygon names of protocol data.</summary>
            internal static class XProtocolElements
            {
                internal const string paramColFormatAtt = "format";
                internal const string paramColPosAtt = "pos";
                internal const string paramColSecAtt = "sec";
                internal const string headerImageStartPostionElem = Constants.ElemStartPos;
                internal const string headerImageEndPostionElem = Constants.ElemEndPos;
                internal const string polyXElem = "xArray";
                internal const string polyYElem = "yArray";
                /// <summary>Fewest points of a polygon.</summary>
                internal const int polyXAtt = 3;
                internal const int polyYAtt = 3;
            }
        }
    }
}
