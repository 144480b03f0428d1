/*
 * Turns a raw measurement into a display value and unit label. The label and divider come from the
 * value kind and from one static unit setting. CalcValueAndUnit asks GetUnitAndDivider for them,
 * and that method reads GetFormatUnit and GetFormatUnitDivider, which switch on the setting.
 */
namespace SyraTro.Misc
{
    public class UnitDividers
    {
        public enum ValUnitsType
        {
            unit = 0,
            unitsquare,
            none,
            undef,
            // Lengths and widths of the reel and its defects are linear values: they take the unit.
            LENGTH = unit,
            SHORTLENGTH = unit,
            WIDTH = unit,
            DefectLength = unit
        }

        /// <summary>
        /// Shared by every caller, so assigning Unit changes the labels and dividers returned by
        /// all later calls.
        /// </summary>
        private static string _unit = "ppm";

        public static string Unit 
        { 
          get { return _unit; } 
          set { _unit=value; } 
        }


        /// <summary>
        /// Kinds none and undef have no case, so they keep an empty label and a divider of 1.0.
        /// </summary>
        public static void GetUnitAndDivider(ValUnitsType valType, out string unitStr, out double divider)
        {
            unitStr = "";
            divider = 1.0;
            double unitDivider = GetFormatUnitDivider();
            string unit = GetFormatUnit();

            switch (valType)
            {
                case ValUnitsType.none:
                    break;
                case ValUnitsType.unit:
                    unitStr = unit;
                    divider = unitDivider;
                    break;
                // Squared kinds square the linear divider: with "ppm" the divider is 1e3 × 1e3 =
                // 1e6 and the label is the unit plus "²".
                case ValUnitsType.unitsquare:
                    unitStr = unit + "²";
                    divider = unitDivider * unitDivider;
                    break;
            }
        }

        public static void CalcValueAndUnit(double baseValue, ValUnitsType valType, out double value, out string unitStr)
        {
            value = baseValue;
            unitStr = "";
            double div;
            string unit;

            GetUnitAndDivider(valType, out unit, out div);

            // A divider of exactly 1.0 leaves the value unscaled and the label empty. This also
            // happens for linear kinds when the setting is unrecognized, even though GetFormatUnit
            // still names a unit.
            if (div != 1.0)
            {
                value = baseValue / div;
                unitStr = unit;
            }
        }

        /// <summary>
        /// Divider of unitless counts (the uses statistics, shown without a unit label): 1.0.
        /// </summary>
        public static double GetDefaultUnitDivider()
        {
            return 1.0;
        }

        /// <summary>
        /// Uses the same selector as GetFormatUnitDivider, but "part/billion" maps to 1e6 here.
        /// </summary>
        public static double GetFormatBaseUnitDivider()
        {
            switch (_unit)
            {
                case "ppm":
                    return 1e3;
                case "part/billion":
                    return 1e6;
                default:
                    return 1.0;
            }
        }

        public static double GetFormatUnitDivider()
        {
            switch (_unit)
            {
                case "ppm":
                    return 1e3;
                case "part/billion":
                    return 1e9;
                default:
                    return 1.0;
            }
        }


        public static string GetFormatBaseUnit()
        {
            switch (_unit)
            {
                case "ppm":
                    return "µg/g";
                case "part/billion":
                    return "g/g";
                default:
                    return "µg/g";
            }
        }

        public static string GetFormatUnit()
        {
            switch (_unit)
            {
                case "ppm":
                    return "μg/g";
                case "part/billion":
                    return "n/g";
                default:
                    return "μg/g";
            }
        }


    }
}
