/*
 * Turns fixed identifier strings (class names, feature names, marker names and SensSet names) into
 * display texts read from the project's Resources class. Each static method is an independent
 * switch over string literals. It returns the matching resource property, or null when the input
 * matches no case. Nothing is cached or shared between the methods, so they need no setup and can
 * be called in any order. Callers get null for unknown input and must handle that themselves, for
 * instance by showing the raw identifier instead.
 */
using SyraTro.HMI.Utilities.Properties;

namespace SyraTro.HMI.Utilities
{
    /// <summary>
    /// Holds only static lookups and declares no fields, so an instance would carry no state.
    /// </summary>
    public class TransResStrings
    {
        /// <summary>
        /// Matches className exactly and case-sensitively, because a C# string switch compares
        /// ordinally. For example, "Scale" returns the Scale resource, while "scale" or " Scale"
        /// skips every case and reaches the null return.
        /// </summary>
        static public string GetRessourceForClassNameByString(string className)
        {
            // A null className matches no case label, so it reaches the null return without
            // throwing.
            switch (className)
            {
                case "ResolutionManager":
                    return Resources.TransRessourcen_ClassName_Utilities_Utilities;
                case "SensSetController":
                    return Resources.TransRessourcen_ClassName_Utilities_SensSetController;
                case "SensSet":
                    return Resources.TransRessourcen_ClassName_Utilities_SensSet;
                case "Scale":
                    return Resources.TransRessourcen_ClassName_Utilities_Scale;
                case "Reducible":
                    return Resources.TransRessourcen_ClassName_Utilities_Reducible;
                case "ReducedPoint":
                    return Resources.TransRessourcen_ClassName_Utilities_ReducedPoint;
                case "ReducedDefect":
                    return Resources.TransRessourcen_ClassName_Utilities_ReducedDefect;
                case "OverlayRectangle":
                    return Resources.TransRessourcen_ClassName_Utilities_OverlayRectangle;
                case "OverlayDefect":
                    return Resources.TransRessourcen_ClassName_Utilities_OverlayDefect;
                case "MySelectableItem":
                    return Resources.TransRessourcen_ClassName_Utilities_MySelectableItem;
                case "MonotoneEnumerator":
                    return Resources.TransRessourcen_ClassName_Utilities_MonotoneEnumerator;
                case "MaximumPixmapSize":
                    return Resources.TransRessourcen_ClassName_Utilities_MaximumPixmapSize;
                case "MarkerScroll":
                    return Resources.TransRessourcen_ClassName_Utilities_MarkerScroll;
                case "MarkerNameProxy":
                    return Resources.TransRessourcen_ClassName_Utilities_MarkerNameProxy;
                case "MarkerMax":
                    return Resources.TransRessourcen_ClassName_Utilities_MarkerMax;
                case "MapTableEntry":
                    return Resources.TransRessourcen_ClassName_Utilities_MapTableEntry;
                case "MapTable":
                    return Resources.TransRessourcen_ClassName_Utilities_MapTable;
                case "LevelSelector":
                    return Resources.TransRessourcen_ClassName_Utilities_LevelSelector;
                case "IStatistis":
                    return Resources.TransRessourcen_ClassName_Utilities_IStatistis;
                case "IProgression":
                    return Resources.TransRessourcen_ClassName_Utilities_IProgression;
                case "GeometricTools":
                    return Resources.TransRessourcen_ClassName_Utilities_GeometricTools;
                case "FilterSerializer":
                    return Resources.TransRessourcen_ClassName_Utilities_FilterSerializer;
                case "FilterElement":
                    return Resources.TransRessourcen_ClassName_Utilities_FilterElement;
                case "FilterExtractor":
                    return Resources.TransRessourcen_ClassName_Utilities_FilterExtractor;
                case "Enumerator":
                    return Resources.TransRessourcen_ClassName_Utilities_Enumerator;
                case "Defect":
                    return Resources.TransRessourcen_ClassName_Utilities_Defect;
                case "DefectSlotProvider":
                    return Resources.TransRessourcen_ClassName_Utilities_DefectSlotProvider;
                case "DefectOverlaySettings":
                    return Resources.TransRessourcen_ClassName_Utilities_DefectOverlaySettings;
                case "CutEdge":
                    return Resources.TransRessourcen_ClassName_Utilities_CutEdge;
                case "CurrentScroll":
                    return Resources.TransRessourcen_ClassName_Utilities_CurrentScroll;
                case "BrushSelection":
                    return Resources.TransRessourcen_ClassName_Utilities_BrushSelection;
                case "AssignedModule":
                    return Resources.TransRessourcen_ClassName_Utilities_AssignedModule;
            }
            // Reached for any class name not listed above, including null. A null result tells the
            // caller that no translation is known for that name.
            return null;
        }

        /// <summary>
        /// Translates one of three feature identifiers. Only "DefectClass", "DefectSize" and
        /// "DefectPosition" yield text; any other value, null included, falls through to the null
        /// return.
        /// </summary>
        static public string GetRessourceForFeatureByString(string feature)
        {
            switch (feature)
            {
                case "DefectClass":
                    return Resources.TransRessourcen_Feature_Utilities_DefectClass;
                case "DefectSize":
                    return Resources.TransRessourcen_Feature_Utilities_DefectSize;
                case "DefectPosition":
                    return Resources.TransRessourcen_Feature_Utilities_DefectPosition;
            }
            // Same fallback as the class-name lookup, so callers can treat every lookup method
            // alike when the result is null.
            return null;
        }

        /// <summary>
        /// Looks up marker captions by their exact identifier. For example, "XStart" gives the
        /// XStart caption, while a differently cased name such as "xStart" or "XSTART" returns
        /// null.
        /// </summary>
        static public string GetRessourceForMarkerNameByString(string markerName)
        {
            switch (markerName)
            {
                case "Rotation":
                    return Resources.TransRessourcen_MarkerName_Utilities_Rotation;
                case "Size":
                    return Resources.TransRessourcen_MarkerName_Utilities_Size;
                case "StartTime":
                    return Resources.TransRessourcen_MarkerName_Utilities_StartTime;
                case "StopTime":
                    return Resources.TransRessourcen_MarkerName_Utilities_StopTime;
                case "XFinish":
                    return Resources.TransRessourcen_MarkerName_Utilities_XFinish;
                case "XStart":
                    return Resources.TransRessourcen_MarkerName_Utilities_XStart;
                case "YFinish":
                    return Resources.TransRessourcen_MarkerName_Utilities_YFinish;
                case "YStart":
                    return Resources.TransRessourcen_MarkerName_Utilities_YStart;
                case "LaserAggregate":
                    return Resources.TransRessourcen_MarkerName_Utilities_LaserAggregate;
                case "Threshold":
                    return Resources.TransRessourcen_MarkerName_Utilities_Threshold;
                case "Negative":
                    return Resources.TransRessourcen_MarkerName_Utilities_Negative;
                case "TotalFibersInDefectIndicationBand":
                    return Resources.TransRessourcen_MarkerName_Utilities_TotalFibersInDefectIndicationBand;
            }
            // Any marker name outside the twelve cases above, null included, yields null.
            return null;
        }

        /// <summary>
        /// Takes no key and goes through no switch. It returns the single resource property
        /// directly, so it has no null fallback of its own, unlike the other lookups.
        /// </summary>
        static public string GetRessourceForMacuName()
        {
            return Resources.TransRessourcen_MacuName_Utilities_Macu;
        }


        /// <summary>
        /// Maps the three SensSet names "Production", "Trouble" and "Inspector" to their display
        /// names, using the same exact ordinal matching as the other lookups.
        /// </summary>
        static public string GetRessourceForSensSetNameByString(string sensSetName)
        {
            switch (sensSetName)
            {
                case "Production":
                    return Resources.TransRessourcen_SensSetName_Utilities_Production;
                case "Trouble":
                    return Resources.TransRessourcen_SensSetName_Utilities_Trouble;
                case "Inspector":
                    return Resources.TransRessourcen_SensSetName_Utilities_Inspector;
            }
            // Any other SensSet name, null included, returns null.
            return null;
        }
    }
}
