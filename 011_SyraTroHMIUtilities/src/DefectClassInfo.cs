/*
 * Carries one defect class's display and limit settings: a name, a color as ushort components,
 * threshold values, a min/max range, a unit label and a unit divider.
 */
namespace SyraTro.HMI.Utilities
{
    public class DefectClassInfo
    {
        /// <summary>
        /// Stores the color and threshold arrays by reference, so later changes to the caller's
        /// arrays show up here.
        /// </summary>
        public DefectClassInfo(string name, ushort[] color, double[] thresholds, double minValue, double maxValue, string unit, double divider)
        {
            DefectClassName = name;
            DefectClassColor = color;
            DefectClassThresholds = thresholds;
            DefectClassMinValue = minValue;
            DefectClassMaxValue = maxValue;
            DefectClassUnit = unit;
            DefectClassUnitDivider = divider;
        }

        public string DefectClassName { get; set; }
        public ushort[] DefectClassColor { get; set; }
        public double[] DefectClassThresholds { get; set; }
        public double DefectClassMinValue { get; set; }
        public double DefectClassMaxValue { get; set; }
        public string DefectClassUnit { get; set; }
        public double DefectClassUnitDivider { get; set; }
    }
}
