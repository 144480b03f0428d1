namespace SyraTro.HMI.Utilities.Properties
{
    /// <summary>
    ///   A strongly-typed resource class for the texts in Resources.resx (one property a key).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyraTro.HMI.Utilities.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string TransRessourcen_ClassName_Utilities_Utilities => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_Utilities", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_SensSetController => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_SensSetController", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_SensSet => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_SensSet", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_Scale => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_Scale", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_Reducible => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_Reducible", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_ReducedPoint => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_ReducedPoint", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_ReducedDefect => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_ReducedDefect", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_OverlayRectangle => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_OverlayRectangle", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_OverlayDefect => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_OverlayDefect", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MySelectableItem => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MySelectableItem", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MonotoneEnumerator => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MonotoneEnumerator", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MaximumPixmapSize => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MaximumPixmapSize", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MarkerScroll => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MarkerScroll", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MarkerNameProxy => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MarkerNameProxy", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MarkerMax => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MarkerMax", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MapTableEntry => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MapTableEntry", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_MapTable => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_MapTable", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_LevelSelector => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_LevelSelector", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_IStatistis => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_IStatistis", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_IProgression => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_IProgression", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_GeometricTools => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_GeometricTools", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_FilterSerializer => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_FilterSerializer", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_FilterElement => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_FilterElement", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_FilterExtractor => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_FilterExtractor", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_Enumerator => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_Enumerator", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_Defect => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_Defect", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_DefectSlotProvider => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_DefectSlotProvider", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_DefectOverlaySettings => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_DefectOverlaySettings", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_CutEdge => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_CutEdge", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_CurrentScroll => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_CurrentScroll", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_BrushSelection => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_BrushSelection", resourceCulture);
        internal static string TransRessourcen_ClassName_Utilities_AssignedModule => ResourceManager.GetString("TransRessourcen_ClassName_Utilities_AssignedModule", resourceCulture);
        internal static string TransRessourcen_Feature_Utilities_DefectClass => ResourceManager.GetString("TransRessourcen_Feature_Utilities_DefectClass", resourceCulture);
        internal static string TransRessourcen_Feature_Utilities_DefectSize => ResourceManager.GetString("TransRessourcen_Feature_Utilities_DefectSize", resourceCulture);
        internal static string TransRessourcen_Feature_Utilities_DefectPosition => ResourceManager.GetString("TransRessourcen_Feature_Utilities_DefectPosition", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_Rotation => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_Rotation", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_Size => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_Size", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_StartTime => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_StartTime", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_StopTime => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_StopTime", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_XFinish => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_XFinish", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_XStart => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_XStart", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_YFinish => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_YFinish", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_YStart => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_YStart", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_LaserAggregate => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_LaserAggregate", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_Threshold => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_Threshold", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_Negative => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_Negative", resourceCulture);
        internal static string TransRessourcen_MarkerName_Utilities_TotalFibersInDefectIndicationBand => ResourceManager.GetString("TransRessourcen_MarkerName_Utilities_TotalFibersInDefectIndicationBand", resourceCulture);
        internal static string TransRessourcen_MacuName_Utilities_Macu => ResourceManager.GetString("TransRessourcen_MacuName_Utilities_Macu", resourceCulture);
        internal static string TransRessourcen_SensSetName_Utilities_Production => ResourceManager.GetString("TransRessourcen_SensSetName_Utilities_Production", resourceCulture);
        internal static string TransRessourcen_SensSetName_Utilities_Trouble => ResourceManager.GetString("TransRessourcen_SensSetName_Utilities_Trouble", resourceCulture);
        internal static string TransRessourcen_SensSetName_Utilities_Inspector => ResourceManager.GetString("TransRessourcen_SensSetName_Utilities_Inspector", resourceCulture);
    }
}
