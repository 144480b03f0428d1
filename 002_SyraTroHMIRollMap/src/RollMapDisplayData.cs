/*
 * Positions items from roll coordinates onto a canvas, and reports mask sensitivity settings from
 * inspection parameter geometries. RewinderLineItem and MaskSensitivityItem both read a
 * DisplayManagement's zoom window, X scale and left scale margin to turn a roll position into a
 * pixel X. They compute their coordinates once in the constructor, so UpdateDisplayCoords must be
 * called again whenever the canvas size, zoom or operation mode changes. For a mask,
 * FindSensitySetForMask yields a parameter set id, and GetIMasksParameters then turns that set's
 * class values into Sensity rows. Rows whose values were edited are coloured red.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyraTro.Reel;
using static SyraTro.Reel.InspectionParams;
namespace SyraTro.HMI.RollMap
{
    public class RewinderLineItem
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and UpdateDisplayCoords then
        /// always yields an empty rectangle.
        /// </summary>
        private DisplayManagement _displayManagement;
        public RewinderLineItem()
        {                       
        }

        public RewinderLineItem(DisplayManagement dispManagement, double pos, RewinderLineType lineType)
        {
            _displayManagement = dispManagement;
            Position = pos;
            LineType = lineType;
            UpdateDisplayCoords();
        }

        public double Position { get; set; }
        public RewinderLineType LineType { get; set; }
        public Rect DisplayCoords { get; set; }
        /// <summary>
        /// Builds a 2-pixel-wide vertical bar centred on the position, or an empty rect when it
        /// cannot be shown. For example, with ZoomXStartPos 1000, ImageScaleX 2, DistLeftFirstScale
        /// 40 and Position 1100, xPrim = (100 / 2) + 40 = 90. That gives Rect(89, 0, 2,
        /// RealCanvasHeight). A zero-sized canvas or a missing DisplayManagement also gives an
        /// empty rect.
        /// </summary>
        public void UpdateDisplayCoords()
        {
            if ((_displayManagement != null) && (_displayManagement.CanvasWidth > 0) && (_displayManagement.CanvasHeight > 0))
            {
                // DefectMarker lines are never drawn here; they fall through to the empty
                // rectangle below.
                if (LineType != RewinderLineType.DefectMarker)
                {
                    int xPrim = 0;
                    int minX = _displayManagement.DistLeftFirstScale;
                    int maxX = _displayManagement.RollmapWidth - _displayManagement.DistRightLastScale;
                    // Outside the zoom window xPrim stays 0, which the range check below rejects
                    // whenever the left margin is positive.
                    if ((Position >= _displayManagement.ZoomXStartPos) && (Position <= _displayManagement.ZoomXEndPos))
                    {
                        xPrim = (int)((Position - _displayManagement.ZoomXStartPos) / _displayManagement.ImageScaleX) + minX;
                    }
                    // The right bound is the rollmap width minus the right scale margin, so lines
                    // that would fall in either margin are hidden.
                    if ((xPrim < minX) || (xPrim > maxX))
                        DisplayCoords = new Rect(0, 0, 0, 0);
                    else
                        DisplayCoords = new Rect(xPrim - 1, 0, 2, _displayManagement.RealCanvasHeight);
                    return;
                }
            }
            DisplayCoords = new Rect(0, 0, 0, 0);
            return;
        }
    }

    public class MaskSensitivityItem
    {
        private DisplayManagement _displayManagment;
        public MaskSensitivityItem()
        {                 
        }
        public MaskSensitivityItem(DisplayManagement dispManagement, InspectionParamGeometries inspectionParamGeometries)
        {
            _displayManagment = dispManagement;
            InspectionParamGeometries = inspectionParamGeometries;
            UpdateDisplayCoords();
        }
        public InspectionParamGeometries InspectionParamGeometries { get; set; }
        public Point DisplayCoords { get; set; } 
        /// <summary>
        /// Computes the point where the mask marker sits. In NormalOperation there is no zoom
        /// offset: posX 300 with scale 2 and margin 40 gives X 190. In the other modes the zoom
        /// start is subtracted first. A position outside the zoom window is placed at X -1000, off
        /// the canvas. Y is always twice StatusBackgroundHeight minus 7.
        /// </summary>
        public void UpdateDisplayCoords()
        {
            if ((_displayManagment != null) && (InspectionParamGeometries != null) && (_displayManagment.CanvasWidth > 0) && (_displayManagment.CanvasHeight > 0))
            {                                
                int xPrim;
                // The smaller of start and end is used, so a mask whose end lies before its start
                // still anchors at its left edge. The value is truncated to an int.
                int posX = (int)Math.Min(InspectionParamGeometries.StartAbsPosition, InspectionParamGeometries.EndAbsPosition);
                int minX = _displayManagment.DistLeftFirstScale;

                if (_displayManagment.OperationMode == DisplayManagement.DisplayOperationModes.NormalOperation)
                {
                    xPrim = (int)(posX / _displayManagment.ImageScaleX) + _displayManagment.DistLeftFirstScale;
                }
                else
                {
                    if ((posX >= _displayManagment.ZoomXStartPos) && (posX <= _displayManagment.ZoomXEndPos))
                    {
                        xPrim = (int)((posX - _displayManagment.ZoomXStartPos) / _displayManagment.ImageScaleX) + minX;
                    }
                    else 
                        xPrim = -1000;
                }

                DisplayCoords = new Point(xPrim, _displayManagment.StatusBackgroundHeight * 2 - 7);
                return;               
            }

            DisplayCoords = new Point();
            return;
        }

        /// <summary>
        /// Prefers the display image's name as the reference key and otherwise uses RefImgId;
        /// turnSide is passed through unchanged to GetReferenceBitmap.
        /// </summary>
        public BitmapSource GetBackImage(bool turnSide)
        {
            if (InspectionParamGeometries != null && InspectionParamGeometries.ImgMaskDisplay != null && InspectionParamGeometries.ImgMaskDisplay.img != null)
            {

                return _displayManagment.GetReferenceBitmap(InspectionParamGeometries.ImgMaskDisplay.img.Name, turnSide);
            }

            return _displayManagment.GetReferenceBitmap(InspectionParamGeometries.RefImgId, turnSide);
        }

        // получение визуальной информации об установленных параметрах для маски
        public Sensitys GetIMasksParameters(Sensitys SensList, string SensID)
        {
            // The caller's collection is cleared and refilled in place and the same instance is
            // returned. An empty SensID leaves it empty.
            SensList.Clear();

            if (SensID.Length > 0)
            {
                foreach (InspectionParamGeometryWithChanges rect in InspectionParamGeometries.ParamGeometries)
                {
                    string id = rect.ParamGeometry.ParamValueSetId;
                    if (id == SensID)
                    {
                        // Keys and Values are walked in parallel by index with ElementAt, so each
                        // class name pairs with the value at the same position. Only the first
                        // geometry using the set is read, because of the break below.
                        for (int i = 0; i < rect.ParamGeometry.ParamValues.Count; i++)
                        {
                            var className = rect.ParamGeometry.ParamValues.Keys.ElementAt(i);
                            bool IsSensityParamsUpdated = IsSensityParamsChanged(rect, className);
                            var SensityParam = rect.ParamGeometry.ParamValues.Values.ElementAt(i);
                            Sensity Sens = new Sensity(className, SensityParam.ValType, SensityParam.ErrorVal, SensityParam.ErrorSpecVal, IsSensityParamsUpdated);
                            SensList.Add(Sens);
                        }
                        break;
                    }
                }
            }
            return SensList;
        }
        // проверка на попадание длины/ширины над/под/в промежутке установок с функции GetIMasksParameters
        public bool MaskIsNotInspected(InspectionParamGeometryWithChanges Parameter)
        {
            bool NotInspected = true;

            if (Parameter != null)
            {
                // проверка на не попадание длины/ширины в промежуток установок маски
                for (int i = 0; i < Parameter.ParamGeometry.ParamValues.Count; i++)
                {
                    var className = Parameter.ParamGeometry.ParamValues.Keys.ElementAt(i);
                    var SensityParam = Parameter.ParamGeometry.ParamValues.Values.ElementAt(i);

                    var minVal = SensityParam.ErrorVal;
                    if (className == SettingFields.Len)
                    {                       
                        if (minVal > 0)
                        {
                            NotInspected = false;
                            break;
                        }
                    }
                    else
                    {
                        if (minVal < 0)
                        {
                            NotInspected = false;
                            break;
                        }
                    }                             
                }                
            }
            return NotInspected;
        }

        // запрос о полученных установок параметров на маску
        public InspectionParamGeometries GetInspectionGeometryData()
        {
            return this.InspectionParamGeometries;
        }
        /// <summary>
        /// Scans every geometry without stopping, so if several share the mask name, the last one
        /// with a non-null set id decides both outputs. It returns an empty string and false when
        /// nothing matches or the name is null or empty.
        /// </summary>
        public string FindSensitySetForMask(string MaskName, out bool IsDefaultMaskSelected)
        {
            string IDSensity = string.Empty;
            IsDefaultMaskSelected = false;
            if (MaskName != null)
            {
                if (MaskName.Length > 0)
                {
                    foreach (InspectionParamGeometryWithChanges rect in InspectionParamGeometries.ParamGeometries)
                    {
                        if (rect.ParamGeometry.GeometryId == MaskName)
                        {
                            if (rect.ParamGeometry.ParamValueSetId != null)
                            {
                                IDSensity = rect.ParamGeometry.ParamValueSetId;
                                IsDefaultMaskSelected = IsStandartMask(rect);
                            }
                        }
                    }
                }
            }
            return IDSensity;
        }
        /// <summary>
        /// A standard geometry always counts as standard; otherwise the result follows whether its
        /// parameter set is standard.
        /// </summary>
        public bool IsStandartMask(InspectionParamGeometryWithChanges Parameter)
        {
            if (!Parameter.ParamGeometry.IsStandardGeometry)            
                return Parameter.ParamGeometry.IsStandardParamSet;
            return true;
        }
        /// <summary>
        /// Collects geometry ids whose set id equals the given name. An empty name also collects
        /// every geometry that has no set id.
        /// </summary>
        public List<string> FindRectWithSensitySet(string SensitySetName)
        {
            List<string> IDRects = new List<string>();
            foreach (InspectionParamGeometryWithChanges rect in InspectionParamGeometries.ParamGeometries)
            {
                var pgId = rect.ParamGeometry.GeometryId;
                if (rect.ParamGeometry.ParamValueSetId != null)
                {
                    if (SensitySetName == rect.ParamGeometry.ParamValueSetId)
                    {
                        IDRects.Add(pgId);
                    }
                }             
                else if (SensitySetName.Length == 0)
                {                   
                     IDRects.Add(pgId);
                }
            }
            return IDRects;
        }
        // проверка не использовалась ли маска в контроле
        public bool IsNewRefImage()
        {
            return InspectionParamGeometries.IsRefImgsNew;
        }
        // проверка, не ставился ли интерфейс изменения положения и размера маски
        public bool IsMaskChanged(InspectionParamGeometryWithChanges Parameter)
        {
            bool IsMaskChanged = false;
            if (Parameter.Change != null)
            {                
                foreach (var P in Parameter.Change)
                {
                    if (P == ParamGeometryChange.Size || P == ParamGeometryChange.Start || P == ParamGeometryChange.End)
                    {
                        IsMaskChanged = true;
                    }
                }
            }
            return IsMaskChanged;
        }        

        // проверка установленных класов для заданной маски
        private bool IsSensityParamsChanged(InspectionParamGeometryWithChanges Parameter, string className)
        {
            bool IsSensityParamsUpdated = false;
            if (Parameter.Change != null)
            {
                string[] ClassNames = null;
                if (Parameter.ChangingClasses != null)
                {
                    if (Parameter.ChangingClasses != "")
                    {
                        if (Parameter.ChangingClasses.Contains(','))
                        {
                            ClassNames = Parameter.ChangingClasses.Split(',');// извлеч классы
                        }
                        else
                        {
                            ClassNames = new string[] { Parameter.ChangingClasses };
                        }
                    }
                }                
                foreach (var P in Parameter.Change)
                {                   
                    if (P == ParamGeometryChange.ParamValue || (P == ParamGeometryChange.OneParamValue && ClassNames != null && ClassNames.Contains(className)))
                    {
                        IsSensityParamsUpdated = true;
                        break;
                    }                    
                }
            }
            return IsSensityParamsUpdated;
        }
        // проверка, не заменясоздалась ли новая групп установок
        private bool IsSensitySetChanged(InspectionParamGeometryWithChanges Parameter)
        {
            bool IsSensitySetChanged = false;
            if (Parameter.Change != null)
            {
                foreach (var P in Parameter.Change)
                {
                    if (P == ParamGeometryChange.ParamValueCategory || P == ParamGeometryChange.ParamValueSetId || P == ParamGeometryChange.OneParamValueNotOverriden)
                    {
                        IsSensitySetChanged = true;
                    }
                }
            }
            return IsSensitySetChanged;
        }
    }
    /// <summary>
    /// One display row for a class setting. Name is left empty by the parameterised constructor,
    /// and the brush is light grey unless the value is new.
    /// </summary>
    public class Sensity
    {
        private string _desciption = string.Empty;
        private string _name = string.Empty;
        private string _value = string.Empty;

        private SolidColorBrush _brush = new SolidColorBrush(Colors.LightGray);

        public Sensity()
        {
            
        }
        public Sensity(string descr, InspectionValueDefClass.ValueType type, double value, InspectionParamValues.SpecialValType isSpecType, bool isNew)
        {         
            Description = descr;            
            Name = string.Empty;

            // The None and VeryBigVal special types show localized resource text instead of the
            // number. Every other special type shows the numeric value.
            if (isSpecType == SyraTro.Reel.InspectionParamValues.SpecialValType.None)
            {
                Value = Application.Current.FindResource("NotDefinedPNS").ToString();               
            }
            else if (isSpecType == InspectionParamValues.SpecialValType.VeryBigVal)
            {
                Value = Application.Current.FindResource("BigValPNS").ToString();                                  
            }
            else
            {
                // Formatted with the current culture's default number format.
                Value = value.ToString();  
            }            
            if (isNew)
            {
                // Red marks a value that IsSensityParamsChanged reported as updated.
                BrushColor = new SolidColorBrush(Colors.Red);
            }
        }
        public string Description { get => _desciption; set => _desciption = value; }
        public string Name { get => _name; set => _name = value; }
        public string Value { get => _value; set => _value = value; }
        public SolidColorBrush BrushColor { get => _brush; set => _brush = value; }
    }
}
