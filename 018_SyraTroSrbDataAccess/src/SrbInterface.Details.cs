using System;
using SyraTro.Reel;

namespace SyraTro.SrbDataAccess
{
    /// <summary>
    /// Names and values the SrbInterface pieces use and no other file gives.
    /// </summary>
    partial class SrbInterface
    {
        /// <summary>The framework's false value, read as <c>esmcfalse != 0</c>.</summary>
        private const int esmcfalse = 0;

        private const string QUERY_SOURCE_TAG = "QuerySource";
        /// <summary>Tag that starts the first field of a PostOrderReelId value ("tag;order;reel").</summary>
        private const string JALNELIA_ORDER_ID_TAG = "JalneliaOrderId";
        private const string DEF_CLASSES_INFO = "DefClassesInfo";
        private const string DEF_CLASSES_NAME_COLUMN = "Name";
        private const string COLOR_FIELD_NAME = "Color";
        private const string VAL_TYPE_NAME = "ValType";
        private const string VAL_DIRECTION_NAME = "ValDirection";

        /// <summary>Splits the order location value "order;location" in two.</summary>
        private static readonly char[] sepChar = { ';' };

        /// <summary>
        /// Detail record of one defect of a defect group: the query and index it answers, the
        /// defect's class, position and relative placement within the group. The defect, class
        /// definition and format may be null and the positions UTool.DBL_DEFAULT: those fields
        /// then stay unset.
        /// </summary>
        lanlador.Mrcrd initM100DetailMrcrd(string query, string idx, DefectData defect,
            InspectionDefectClassDefinition defClassDefinition, Format format,
            double startRel, double defRel, double endRel)
        {
            var detail = new lanlador.Mrcrd(new lanlador.Rcrddscr("query;index;className;position;startRel;defRel;endRel"), 1);
            detail.set(0, "query", query ?? "");
            detail.set(0, "index", idx ?? "");
            if (defect != null)
            {
                if (defect.ClassInfo != null)
                    detail.set(0, "className", defect.ClassInfo.ClassName);
                detail.set(0, "position", defect.AbsPosition);
            }
            if (startRel != UTool.DBL_DEFAULT) detail.set(0, "startRel", startRel);
            if (defRel != UTool.DBL_DEFAULT) detail.set(0, "defRel", defRel);
            if (endRel != UTool.DBL_DEFAULT) detail.set(0, "endRel", endRel);
            return detail;
        }

        /// <summary>Detail record of a sample measure: its id, range and status.</summary>
        lanlador.Mrcrd initMeasureDetailMrcrd(MeasureData meas, string kind)
        {
            if (meas == null) return null;
            var detail = new lanlador.Mrcrd(new lanlador.Rcrddscr("kind;posId;startEnd;status"), 1);
            detail.set(0, "kind", kind);
            detail.set(0, "posId", meas.PosId() ?? "");
            detail.set(0, "startEnd", new lanlador.Dpair(meas.AbsStartPosition, meas.AbsEndPosition));
            detail.set(0, "status", (int)meas.Status());
            return detail;
        }

        lanlador.Mrcrd initBarcodeDetailMrcrd(BarcodeMeasureData meas)
        {
            var detail = initMeasureDetailMrcrd(meas, "Barcode");
            detail?.set(0, "hri", meas.Hri() ?? "");
            detail?.set(0, "grade", meas.Overall_class() ?? "");
            return detail;
        }

        lanlador.Mrcrd initSpectralColorDetailMrcrd(SpectralColorMeasureData meas)
        {
            var detail = initMeasureDetailMrcrd(meas, "SpectralColor");
            detail?.set(0, "field", meas.Name() ?? "");
            detail?.set(0, "deltaE", meas.De());
            return detail;
        }

        lanlador.Mrcrd initIcmDetailMrcrd(IcmMeasureData meas)
        {
            var detail = initMeasureDetailMrcrd(meas, "Icm");
            detail?.set(0, "field", meas.Name() ?? "");
            detail?.set(0, "deltaE", meas.De());
            return detail;
        }

        lanlador.Mrcrd initSisDetailMrcrd(SisMeasureData meas, Format format)
        {
            var detail = initMeasureDetailMrcrd(meas, "Sis");
            detail?.set(0, "rating", meas.Rating());
            return detail;
        }

        lanlador.Mrcrd initRlmDetailMrcrd(RlmMeasureData meas, Format format)
        {
            var detail = initMeasureDetailMrcrd(meas, "Rlm");
            detail?.set(0, "currLength", meas.CurrLength());
            detail?.set(0, "refLength", meas.RefLength());
            return detail;
        }
    }

    /// <summary>Field names of the sample-module response records (used as case labels).</summary>
    static class ReelSrb
    {
        public const string detId_str = "detId";
        public const string module_str = "module";
        public const string positionDetailRange_str = "positionDetailRange";
        public const string status_str = "status";
        public const string sampleArea_str = "sampleArea";
        public const string colorDetail_str = "colorDetail";
    }

    /// <summary>Result of a record set: 0 is success, as lanlador returns it.</summary>
    enum SyraTroErrorCode : uint { Success = 0 }

    static class LANLADOR_Error
    {
        public const int SUCCESS = 0;
    }

    static class UTool
    {
        /// <summary>Default (first) value of an enumeration.</summary>
        public const int ENUM_DEFAULT = 0;
        /// <summary>Marks a double that holds no value.</summary>
        public const double DBL_DEFAULT = double.MinValue;
    }

    /// <summary>Success result of a record set (SrbInterface.ModuleDetails.cs).</summary>
    static class SyraTroCommon
    {
        public const int defaultSuccess = 0;
    }

    /// <summary>Field of the key/value detail record whose rows are SrbRegistryFileData.columns.</summary>
    static class Globals
    {
        public const string valueKeyColDB = "Value";
    }

    /// <summary>Rows of the key/value detail record of a colour module measure.</summary>
    static class SrbRegistryFileData
    {
        public enum columns { ImageAct, ImageRef, Name, Pos, DateRel, Cluster, Field, DeltaL, DeltaA, DeltaB, ImageColor, ImageRefColor, DeltaE, De_max }
    }

    /// <summary>Group status reported as "stacked" in the defect table.</summary>
    enum GroupingReturnStatus { STACKED = (int)DefectData.DefectStatusType.relevant }

    /// <summary>Lane status of a lane the camera inspects.</summary>
    static class DefectInclusion
    {
        public const UseAreaStatusData.LStatus CAMERAONLY = UseAreaStatusData.LStatus.accepted;
    }

    /// <summary>Value orientation reported as the horizontal direction.</summary>
    static class DefClassValOrientation
    {
        public const InspectionValueDefClass.ValueOrientation HORIZONTAL = InspectionValueDefClass.ValueOrientation.positive;
    }
}

namespace lanlador
{
    /// <summary>Return code of a lanlador call, compared with the int results of Mrcrd.set.</summary>
    public struct TOOL
    {
        private readonly int value;
        private TOOL(int v) { value = v; }
        public static explicit operator TOOL(int v) { return new TOOL(v); }
        public static implicit operator int(TOOL t) { return t.value; }
    }
}
