/*
 * Drives a roll map screen where a reel's defects are reviewed and, with the right permission,
 * edited. Init must run first: it wires RollMapCtrl to the data server and status controls, sets
 * visibility and edit rights from configuration, fills the threshold mode box and the defect
 * filter, and only then sets _isInitialized, which gates the filter and threshold mode handlers.
 * Selection events from the roll map either build a detail object directly or, for a single TC
 * group, store _selectedDefectGroup and hand index keys to DefectDetailView, whose later requests
 * read that group to fill the thumbnails and FormatOverviewCtrl. Checkbox handlers write each
 * measuring system's show mode into both the configuration and the roll map. A dispatcher timer
 * started on Loaded leaves edit mode once the current order is missing from the incoming reel
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.Commands;
using SyraTro.Data;
using SyraTro.HMI.RollMap;
using SyraTro.HMI.RollMap.EventArguments;
using SyraTro.HMI.DefectDetailView;
using SyraTro.HMI.DefectDetailView.EventArguments;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.Utilities.EventArguments;
using SyraTro.Misc;
using SyraTro.Reel;
using Application = System.Windows.Application;
using NavigationCommands = SyraTro.Commands.NavigationCommands;
using SyraTro.HMI.UserManager;
using SyraTro.Data.Query;
using Size = System.Windows.Size;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SyraTro.SyraTroScreen
{
   /// <summary>
   /// Interaktionslogik für RollMapEdit.xaml
   /// </summary>
   public partial class RollMapEdit
   {

      #region private fields
      /// <summary>
      /// False while Init runs and after an Init that threw. It gates
      /// DefectFilterCtrl_ValueChangedEvent and ComboBoxThresholdMode_SelectionChanged, so the
      /// combo selection and filter refresh done inside Init neither recalculate the roll map nor
      /// overwrite the configured threshold mode.
      /// </summary>
      private bool _isInitialized;
      /// <summary>
      /// Design-time height of the defect filter row, captured in the constructor. Init sets that
      /// row to 0 for users without edit rights, so this is the only place the original height can
      /// be restored from.
      /// </summary>
      private double _buttonHeight;
      /// <summary>
      /// Created on the first Loaded and reused afterwards, so its Tick handler is attached only
      /// once however often the screen is loaded and unloaded.
      /// </summary>
      private System.Windows.Threading.DispatcherTimer _closeReelTimer;
      /// <summary>
      /// The TC defect group picked in the roll map. It is set only when exactly one
      /// DefectGroupDataByUseArea is selected, and is cleared for other TC selections.
      /// DefectDetailView_RequestDefectInfosEvent indexes its DefectsList with the keys built from
      /// it. When it is null, that handler only resets the format overview.
      /// </summary>
      private DefectGroupDataByUseArea _selectedDefectGroup;
      /// <summary>
      /// Design-time width of the format overview column, kept so that Init can restore it after it
      /// has been collapsed to 0 for a reel without TC data or reference image.
      /// </summary>
      private double _columnFormatOverviewWidth;
      #endregion

      #region construction
      /// <summary>
      /// Puts the roll map into edit mode with normal lane direction and copies the statistics flag
      /// to both the map and the total status control. Init later reassigns both status control
      /// links.
      /// </summary>
      public RollMapEdit()
      {
         InitializeComponent();

         RollMapCtrl.OperationMode = OperationMode.Edit;
         RollMapCtrl.LaneDirection = LaneDisplayDirection.Normal;
         RollMapCtrl.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
         RollMapCtrl.StatusCtrlLane = ReelStatusCtrlTotal;
         // The two layout sizes are read here, before any Init call can set them to 0.
         _buttonHeight = ColumnDefectFilter.Height.Value;
         _columnFormatOverviewWidth = ColumnFormatOverview.Width.Value;

         ReelStatusCtrlTotal.IsUseStatistics = ((App)Application.Current).Configuration.IsUsesStatistics;
      }
      #endregion

      #region RollMap Events
      
      /// <summary>
      /// Defect(s) selected in RollMap
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void RollMapCtrl_DefectSelectedEvent(object sender, DefectSelectedEventArgs e)
      {
         // Any exception while building the detail data, for example from DateTime.Parse on a
         // malformed time string or a cast, ends in the catch below. The catch disables the status
         // button and empties the detail view instead of letting the event fail.
         try
         {
            InspectionModules dataType = e.DataType;
            List<object> defectData = e.DefectData;

            // A selection of None, or null data, is the deselect case handled by the final else
            // branch.
            if (dataType != InspectionModules.None && defectData != null)
            {
               // Removes the highlight of the previously shown defect before anything new is
               // displayed, whichever module type was selected.
               FormatOverviewCtrl.ClearOverlay();

               if (dataType == InspectionModules.Tc)
               {
                  // build list of DefectIds
                  Dictionary<int, double> defectIdList = new Dictionary<int, double>();
                  // Without a data server the TC branch falls through to clearing the group and
                  // disabling the status button, while still passing an empty key list to the
                  // view.
                  if (((App)Application.Current).DataServer != null)
                  {
                     // The check needs exactly one object whose runtime type is
                     // DefectGroupDataByUseArea itself, because GetType() is compared and not
                     // matched with "is". A multi-selection of groups, or a derived type, takes
                     // the else branch and clears the selection.
                     if (defectData != null && defectData.Count == 1 && defectData[0].GetType() == typeof(DefectGroupDataByUseArea))
                     {
                        _selectedDefectGroup = (DefectGroupDataByUseArea)defectData[0];
                        if (_selectedDefectGroup != null) 
                        {
                           // Keys are indexes into DefectsList plus 1 (the view takes key 0 as
                           // "none"), not defect ids. DefectDetailView later passes them back through
                           // DefectDetailView_RequestDefectInfosEvent as e.DefectIndex. Each value
                           // is the defect's class magnitude.
                           for (int i = 0; i < _selectedDefectGroup.DefectsList.Count; i++)
                           {
                              // add only TC defects, that have an referenceImage for all cameras (and the visualization in the camera/zone system)
                              if (_selectedDefectGroup.DefectsList[i].ImageInfo != null && _selectedDefectGroup.DefectsList[i].Visual(_selectedDefectGroup.VisRect) != null && _selectedDefectGroup.DefectsList[i].ClassInfo != null)
                              {
                                 // Example: DefectsList has three defects and only the one at
                                 // index 1 lacks ImageInfo. The keys are then 1 and 3, each mapped
                                 // to that defect's class magnitude.
                                 defectIdList.Add(i + 1, _selectedDefectGroup.DefectsList[i].ClassInfo.Magnitude);
                              }
                           }

                           // Only when no defect qualified with images is the list rebuilt from
                           // every defect that has class info, so the view still gets entries when
                           // no images are stored.
                           if (defectIdList.Count == 0)
                           {
                              // there are no images available -> maybe silent copy (take only defects with info data)
                              for (int i = 0; i < _selectedDefectGroup.DefectsList.Count; i++)
                              {
                                 if (_selectedDefectGroup.DefectsList[i].ClassInfo != null)
                                 {
                                    defectIdList.Add(i + 1, _selectedDefectGroup.DefectsList[i].ClassInfo.Magnitude);
                                 }
                              }
                           }
                        }

                        // The status button is enabled for any single selected group, even one
                        // whose key list ends up empty.
                        ButtonDefectStatus.IsEnabled = true;
                     }
                     else
                     {
                        _selectedDefectGroup = null;
                        ButtonDefectStatus.IsEnabled = false;
                     }
                  }
                  else
                  {
                     _selectedDefectGroup = null;
                     ButtonDefectStatus.IsEnabled = false;
                  }

                  // For TC no detail object is built here. The view receives only the keys. An
                  // empty key list also empties the detail panel, because nothing will be
                  // requested for it.
                  DefectDetailView.DefectIdList = defectIdList;
                  if (defectIdList.Count == 0) DefectDetailView.DetailInfo = null;                
               }
               else if (dataType == InspectionModules.Sis)
               {
                  // Starts as an empty detail object. It is replaced by null when the selection
                  // shape or contents do not match, so the view is cleared in those cases.
                  SISDetailInfo detailInfo = new SISDetailInfo();

                  ButtonDefectStatus.IsEnabled = false;

                  // SIS selections must contain exactly two objects: module data first, then
                  // measure data. The second is accepted by exact type or by runtime type name.
                  // The same pattern is used for ICM, barcode, spectral color and RLM below.
                  if (defectData != null && defectData.Count == 2 &&
                      defectData[0].GetType() == typeof(SisModuleData) &&
                      (defectData[1].GetType() == typeof(SisMeasureData) || defectData[1].GetType().Name == "SISMeasureData"))
                  {
                     SisModuleData moduleData = (SisModuleData)defectData[0];
                     SisMeasureData measureData = (SisMeasureData)defectData[1];

                     if (moduleData != null && measureData != null)
                     {
                        ButtonDefectStatus.IsEnabled = true;

                        BitmapSource defectBitmap;
                        // The bitmap returned by this call is shown as the detail's DefectImage,
                        // and the bitmap returned through the out parameter as its RefImage.
                        // Either may be null, which the following branches pass through as null.
                        BitmapSource reference = ((App)Application.Current).DataServer.GetSISDefectBitmapAreaWithRef(measureData, out defectBitmap);
                        if (reference != null)
                        {
                           detailInfo.DefectImage = reference; 
                        }
                        else
                        {
                           detailInfo.DefectImage = null;
                        }
                        detailInfo.Rating = measureData.Rating();
                        detailInfo.IsError = measureData.IsError();
                        // The measurement's Time string is parsed with DateTime.Parse under the
                        // current culture and reformatted. A string that does not parse throws
                        // into the outer catch, which empties the detail view.
                        detailInfo.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(measureData.Time));
                        // Non-error measurements are drawn with the blue preset and error
                        // measurements with the red preset. The value is a one-element color
                        // array.
                        if (!detailInfo.IsError)
                        {
                           detailInfo.DefectVisColor = new ushort[] { VisColorPresetItems.BLUE };
                        }
                        else
                        {
                           detailInfo.DefectVisColor = new ushort[] {VisColorPresetItems.RED};
                        }

                        if (defectBitmap != null)
                        {
                           detailInfo.RefImage = defectBitmap; 
                        }
                        else
                        {
                           detailInfo.RefImage = null;
                        }
                     }
                     else
                     {
                        detailInfo = null;
                     }
                  }
                  else
                  {
                     detailInfo = null;
                  }
                  DefectDetailView.DetailInfo = detailInfo;
               }
               else if (dataType == InspectionModules.Icm)
               {
                  ButtonDefectStatus.IsEnabled = false;

                  ICMDetailInfo detailInfo = new ICMDetailInfo();

                  if (defectData != null && defectData.Count == 2 &&
                      defectData[0].GetType() == typeof(IcmModuleData) &&
                      (defectData[1].GetType() == typeof(IcmMeasureData) || defectData[1].GetType().Name == "ICMMeasureData") )
                  {
                     IcmModuleData moduleData = (IcmModuleData)defectData[0];
                     IcmMeasureData measureData = (IcmMeasureData)defectData[1];

                     if (moduleData != null && measureData != null)
                     {
                        // Method and nominal Lab values are filled only when reference data
                        // exists. Otherwise they keep the detail object's defaults.
                        if (measureData.ReferenceData() != null)
                        {
                           detailInfo.Method = measureData.ReferenceData().Method();
                           detailInfo.NominalLab = measureData.ReferenceData().NomLab();
                        }
                        detailInfo.DeltaE = measureData.De();
                        detailInfo.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(measureData.Time));
                        if (measureData.FieldParameterData() != null)
                        {
                           detailInfo.Tolerance = measureData.FieldParameterData().Tolerance();
                        }
                        // Position label in the form group / measurement name / . For example,
                        // group "A" and name "P2" give "A / P2 / ".
                        detailInfo.GroupPosition = measureData.FieldParameterData().GroupName() + " / " + measureData.Name() + " / ";
                        detailInfo.ActualLab = measureData.ActLab();
                     }
                     else
                     {
                        detailInfo = null;
                     }
                  }
                  else
                  {
                     detailInfo = null;
                  }
                  DefectDetailView.DetailInfo = detailInfo;
               }
               else if (dataType == InspectionModules.Barcode)
               {
                  ButtonDefectStatus.IsEnabled = false;

                  BCDetailInfo detailInfo = new BCDetailInfo();

                  if (defectData != null && defectData.Count == 2 &&
                      defectData[0].GetType() == typeof(BarcodeModuleData) &&
                      (defectData[1].GetType() == typeof(BarcodeMeasureData) || defectData[1].GetType().Name == "BCMeasureData"))
                  {
                     BarcodeModuleData moduleData = (BarcodeModuleData)defectData[0];
                     BarcodeMeasureData measureData = (BarcodeMeasureData)defectData[1];

                     if (moduleData != null && measureData != null)
                     {
                        // Copies the barcode type, human-readable text and overall grade values
                        // from the measure data into the detail object unchanged.
                        detailInfo.BarcodeType = measureData.BcType(); 
                        detailInfo.HRI = measureData.Hri();
                        detailInfo.Overall = measureData.Overall();
                        detailInfo.OverallClass = measureData.Overall_class(); 
                        detailInfo.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(measureData.Time));
                     }
                     else
                     {
                        detailInfo = null;
                     }
                  }
                  else
                  {
                     detailInfo = null;
                  }
                  DefectDetailView.DetailInfo = detailInfo;
               }
               else if (dataType == InspectionModules.Spectralcolor)
               {
                  ButtonDefectStatus.IsEnabled = false;

                  SpectralColorDetailInfo detailInfo = new SpectralColorDetailInfo();

                  if (defectData != null && defectData.Count == 2 &&
                      defectData[0].GetType() == typeof(SpectralColorModuleData) &&
                      (defectData[1].GetType() == typeof(SpectralColorMeasureData) || defectData[1].GetType().Name == "SpectralColorMeasureData"))
                  {
                     SpectralColorModuleData moduleData = (SpectralColorModuleData)defectData[0];
                     SpectralColorMeasureData measureData = (SpectralColorMeasureData)defectData[1];

                     if (moduleData != null && measureData != null)
                     {
                        BitmapSource referenceBitmap;
                        // Here the bitmap returned by the call becomes DefectImage and the out
                        // bitmap becomes RefImage, matching the variable names used in this
                        // branch.
                        BitmapSource defectBitmap = ((App)Application.Current).DataServer.GetSpectralColorDefectBitmapAreaWithRef(measureData, out referenceBitmap);
                        if (defectBitmap != null)
                        {
                           detailInfo.DefectImage = defectBitmap;
                        }
                        else
                        {
                           detailInfo.DefectImage = null;
                        }
                        if (referenceBitmap != null)
                        {
                           detailInfo.RefImage = referenceBitmap;
                        }
                        else
                        {
                           detailInfo.RefImage = null;
                        }

                        // Builds the same group / name / position label format as the ICM branch,
                        // here from the FieldParameterData property.
                        detailInfo.GroupPosition = measureData.FieldParameterData.GroupName() + " / " + measureData.Name() + " / ";
                        detailInfo.PlausiCheck = measureData.PlausiCheck;
                        detailInfo.DeltaE = measureData.De();
                        detailInfo.Method = measureData.Method;
                        detailInfo.DeltaD = measureData.DeltaDensity;

                        detailInfo.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(measureData.Time));
                        if (measureData.ReferenceData != null)
                        {
                           detailInfo.NominalLab = measureData.ReferenceData.NomLab();
                           detailInfo.NominalD = measureData.ReferenceData.NominalDensity;
                        }
                        if (measureData.FieldParameterData != null)
                        {
                           detailInfo.Tolerance = measureData.FieldParameterData.Tolerance();
                           detailInfo.DTolerance = measureData.FieldParameterData.DensityTolerance;
                        }
                        detailInfo.ActualLab = measureData.ActLab();
                        detailInfo.ActualD = measureData.ActualDensity;
                        // The dot gain is the actual tone value minus the nominal one, and only
                        // when neither is NaN. For example, 52.0 actual and 50.0 nominal give 2.0.
                        // If either value is NaN it stays 0.
                        double dotGain = 0; // it calculates then 0%
                        if (!double.IsNaN(measureData.ActualToneValue))
                        {
                           if (!double.IsNaN(measureData.ReferenceData.NominalTonevalue))
                           {
                              dotGain = measureData.ActualToneValue - measureData.ReferenceData.NominalTonevalue;
                           }
                        }
                        detailInfo.Dotgain = dotGain;
                        detailInfo.ActualOp = measureData.ActualOpacity;
                     }
                     else
                     {
                        detailInfo = null;
                     }
                  }
                  else
                  {
                     detailInfo = null;
                  }
                  DefectDetailView.DetailInfo = detailInfo;
               }
               else if (dataType == InspectionModules.Rlm)
               {
                  ButtonDefectStatus.IsEnabled = false;

                  RLMDetailInfo detailInfo = new RLMDetailInfo();

                  if (defectData != null && defectData.Count == 2 &&
                      defectData[0].GetType() == typeof(RlmModuleData) &&
                      (defectData[1].GetType() == typeof(RlmMeasureData) || defectData[1].GetType().Name == "RLMMeasureData"))
                  {
                     RlmModuleData moduleData = (RlmModuleData)defectData[0];
                     RlmMeasureData measureData = (RlmMeasureData)defectData[1];

                     if (moduleData != null && measureData != null)
                     {
                        // RLM detail shows the current length, web speed and reference length as
                        // the measure data returns them, plus the formatted time.
                        detailInfo.CurrLength = measureData.CurrLength();
                        detailInfo.Webspeed = measureData.WebSpeed();
                        detailInfo.RefLength = measureData.RefLength();
                        detailInfo.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(measureData.Time));
                     }
                     else
                     {
                        detailInfo = null;
                     }
                  }
                  else
                  {
                     detailInfo = null;
                  }
                  DefectDetailView.DetailInfo = detailInfo;
               }
            }
            else  // cleanup of defect properties view
            {
               ButtonDefectStatus.IsEnabled = false;
               DefectDetailView.DetailInfo = null;
            }

            // After every selection the toggle button is set from the roll map's own multiselect
            // flag, so the two cannot drift apart after the map changes selection mode.
            ButtonMultiSelect.IsChecked = RollMapCtrl.IsMultiSelect;
         }
         catch
         {
            ButtonDefectStatus.IsEnabled = false;
            DefectDetailView.DetailInfo = null;
         }
      }

      /// <summary>
      /// Macu selected in RollMap
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      protected void RollMapCtrl_MacuSelectedEvent(object sender, MacuSelectedEventArgs e)
      {
         string areaId = e.AreaId;
         // The delete button is enabled only while the roll map reports a non-empty area id, so an
         // empty id from a deselect disables it.
         ButtonDeleteMacu.IsEnabled = (areaId != string.Empty);
      }
      #endregion

      #region RootGrid/Key Events
      /// <summary>
      /// Runs as a tunnelling event on the root grid before child controls see the key. Focus is
      /// first cleared and then given to the defect filter for N, H and Z, and to the roll map for
      /// every other key.
      /// </summary>
      private void RootGrid_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         Keyboard.ClearFocus();

         if ((e.Key == Key.N) || (e.Key == Key.H) || (e.Key == Key.Z))
         {
            Keyboard.Focus(DefectFilterCtrl);
         }
         else
         {
            Keyboard.Focus(RollMapCtrl);
         }
      }

      /// <summary>
      /// Starts the close-reel check, which runs every ReelSummaryUpdateInterval ms while the
      /// screen is loaded.
      /// </summary>
      private void RootGrid_Loaded(object sender, RoutedEventArgs e)
      {
         if (_closeReelTimer == null)
         {
            _closeReelTimer = new System.Windows.Threading.DispatcherTimer();
            _closeReelTimer.Tick += _closeReelTimer_Tick;
         }
         // The configured interval is cast to int and clamped to at least 100 ms. A setting of 0
         // or 50 gives 100 ms, and 1500 gives 1500 ms.
         _closeReelTimer.Interval = TimeSpan.FromMilliseconds(Math.Max((int)((App)Application.Current).Configuration.ReelSummaryUpdateInterval, 100));
         _closeReelTimer.IsEnabled = true;
      }

      private void RootGrid_Unloaded(object sender, RoutedEventArgs e)
      {
         // The timer is only disabled, not discarded, so the next Loaded re-enables the same
         // instance with a freshly read interval.
         if (_closeReelTimer != null) _closeReelTimer.IsEnabled = false;
      }
      #endregion

      #region Event methods
      /// <summary>
      /// Acts only when an order id is set, the active sub-application is the reel view, the reel
      /// is in edit state and a current job summary is chosen. Otherwise each tick does nothing.
      /// </summary>
      private void _closeReelTimer_Tick(object sender, EventArgs e)
      {
         if (((App)Application.Current).DataServer.OrderId != null)
         {
            if (((App)Application.Current).DataServer.OrderId != "")
            {
               if (((App)Application.Current).Configuration.ActualSubapp == App.ReelView)
               {
                  if (((App) Application.Current).Configuration.StateReelInEdit)
                  {
                     if (CurrentJobSummaryAccess.IsChoosen)
                     {
                        bool currReelInAvailableJobs = false;

                        // Fetches the incoming reels. The empty filter string and the two
                        // DateTime.Now values are passed as they stand on every tick.
                        List<AvailableReel> availableReels = ((App) Application.Current).DataServer.GetOrderFilterSummary(EFilterCategory.INCOMING, "", DateTime.Now, DateTime.Now);

                        //If the Reel (curating) has been deleted, it's automatically completed!
                        //Have to switch the screen to overview!
                        foreach (AvailableReel reel in availableReels)
                        {
                           // The match is a substring test on the current order id. For example, a
                           // current id of "A-120" counts as present when a reel's OrderId is
                           // "120".
                           if (((App) Application.Current).DataServer.OrderId.Contains(reel.OrderId))
                           {
                              currReelInAvailableJobs = true;
                              break;
                           }
                        }
                        //Close current reel if deleted...
                        if (!currReelInAvailableJobs)
                        {
                           //Close edit mode...
                           CanvasFilterDefects.Visibility = Visibility.Collapsed;

                           //Update filter settings
                           SaveDefectClassThresholds();

                           ButtonDefectFilter.IsChecked = true;
                           // Navigation runs only after the thresholds have been saved, so a
                           // deleted reel still keeps the user's filter settings when the checkbox
                           // for saving is on.
                           NavigationCommands.ReelCompletedInEditMode.Execute(null,null);
                        }
                     }
                  }
               }
            }
         }
      }
      #endregion

      #region DefectFilter events
      /// <summary>
      /// Turns the filter control's per-class thresholds into two parallel arrays, names and
      /// threshold arrays at the same position i, and hands them with the configured threshold mode
      /// to the roll map for level recalculation. It does nothing before Init has finished.
      /// </summary>
      protected void DefectFilterCtrl_ValueChangedEvent(object sender, EventArgs e)
      {                                                                                            
         if (_isInitialized)
         {
            if (DefectFilterCtrl.DefectClassInfos != null)
            {
               // save the actual thresholds before updating the RollMap

               string[] nameArray = new string[DefectFilterCtrl.DefectClassInfos.Count];
               double[][] thresholdsArray = new double[DefectFilterCtrl.DefectClassInfos.Count][];
               for (int i = 0; i < DefectFilterCtrl.DefectClassInfos.Count; i++)
               {
                  string dataName = DefectFilterCtrl.DefectClassInfos.Keys.ElementAt(i);
                  DefectClassInfo dataItem = DefectFilterCtrl.DefectClassInfos[dataName];
                  nameArray[i] = dataName;
                  thresholdsArray[i] = dataItem.DefectClassThresholds;
               }
               // The mode comes from the configuration, which
               // ComboBoxThresholdMode_SelectionChanged updates before it rebuilds the filter, so
               // the arrays and the mode always describe the same threshold kind.
               RollMapCtrl.CalcAndUpdateDefectLevel(new DefectLevelClassData(nameArray, thresholdsArray, ((App) Application.Current).Configuration.DefectLevelThresholdMode));
            }
         }
      }
      #endregion
     
      #region ButtonDefectFilter events
      /// <summary>
      /// Checking the filter toggle only shows the filter panel. Thresholds are saved when it is
      /// unchecked.
      /// </summary>
      private void ButtonDefectFilter_Checked(object sender, RoutedEventArgs e)
      {
         CanvasFilterDefects.Visibility = Visibility.Visible;
      }
      private void ButtonDefectFilter_Unchecked(object sender, RoutedEventArgs e)
      {
         // Hiding the panel also persists the thresholds, subject to the save checkbox tested in
         // SaveDefectClassThresholds.
         CanvasFilterDefects.Visibility = Visibility.Collapsed;
         SaveDefectClassThresholds();
      }
      #endregion

      #region DefectFilterCtrl Events
      /// <summary>
      /// Enables or disables, through the roll map, all defects of the reported level, according to
      /// the filter control's on or off status.
      /// </summary>
      private void DefectFilterCtrl_DefectStatusChangedEvent(object sender, DefectStatusChangedEventArgs e)
      {
         bool status = e.Status;
         int level = e.Level;

         if (status)
         {
            RollMapCtrl.DefectSetStatusByLevel(level, DefectData.DefectStatusType.DefectStatusEnabled);
         }
         else
         {
            RollMapCtrl.DefectSetStatusByLevel(level, DefectData.DefectStatusType.DefectStatusDisabled);
         }
      }
      #endregion

      #region Misc Methods
      private void RootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Any resize of the root grid resets the filter toggle to checked.
         ButtonDefectFilter.IsChecked = true;
      }

      protected void RollMapCtrl_VerticalScrollEvent(object sender, RollMapOffsetEventArgs e)
      {
         // Keeps the lane status control scrolled in step with the roll map's vertical offset.
         LaneStatusCtrl.SetVerticalScrollEventOffset(e.Offset);
      }
      #endregion

      private void ButtonDefectFilter_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         // The filter toggle never keeps keyboard focus. Focus goes straight back to the root
         // grid.
         Keyboard.Focus(RootGrid);
      }

      /// <summary>
      /// Collapses the filter panel, saves thresholds if enabled, then leaves through the
      /// navigation command that matches the active sub-application. In any other sub-application
      /// no navigation happens.
      /// </summary>
      private void ButtonComplete_Click(object sender, RoutedEventArgs e)
      {
         CanvasFilterDefects.Visibility = Visibility.Collapsed;
         ButtonDefectFilter.IsChecked = true;

         // save the actual thresholds
         SaveDefectClassThresholds();

         // switch to overview (reelView)
         if (((App)Application.Current).Configuration.ActualSubapp == App.EditView)
         { 
            NavigationCommands.ReelCompletedInEditMode.Execute(null, null);
         }
         else if (((App)Application.Current).Configuration.ActualSubapp == App.ProtocolView)
         {
            NavigationCommands.ReelCompletedInProtocolViewerMode.Execute(null, null);
         }
      }

      private void ButtonScrollLeft_Click(object sender, RoutedEventArgs e)
      {
         // The four scroll buttons delegate to the roll map's previous or next defect and upper or
         // lower lane navigation, each guarded against a missing control.
         if (RollMapCtrl != null) RollMapCtrl.SelectPreviousDefect();
      }

      private void ButtonScrollRight_Click(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null) RollMapCtrl.SelectNextDefect();

      }

      private void ButtonScrollUp_Click(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null) RollMapCtrl.ScrollToUpperLane();
      }

      private void ButtonScrollDown_Click(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null) RollMapCtrl.ScrollToLowerLane();
      }

      private void ButtonZoomAll_Click(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null) RollMapCtrl.ZoomAll();
         ButtonMultiSelect.IsChecked = false; // deactivate multiselection, because it is not useful here
      }

      private void ButtonDefectStatus_Click(object sender, RoutedEventArgs e)
      {
         // Toggles the enabled or disabled state of the defects currently selected in the roll
         // map. The button is enabled only after a suitable selection event.
         if (RollMapCtrl != null) RollMapCtrl.SwitchSelectedStates();
      }

      private void ButtonDeleteMacu_Click(object sender, RoutedEventArgs e)
      {
         // Deletes the roll map's selected waste area. The button is enabled only while
         // MacuSelectedEvent reports a non-empty area id.
         if (RollMapCtrl != null) RollMapCtrl.DeleteSelectedWaste();
      }

      #region SporadicDefects events
      /// <summary>
      /// TC uses the plain checkbox sense, where checked means ALWAYS and unchecked means NEVER.
      /// The chained assignment writes the same value to the configuration and to the roll map.
      /// Init reads it back and also treats GOODONLY as checked.
      /// </summary>
      private void CheckBoxTCDefects_Checked(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            ((App) Application.Current).Configuration.TCDataToShow =
               RollMapCtrl.TCDataToShow = MeasDataToShow.ALWAYS;
            RollMapCtrl.UpdateView(true);
         }
      }

      private void CheckBoxTCDefects_Unchecked(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            ((App) Application.Current).Configuration.TCDataToShow =
               RollMapCtrl.TCDataToShow = MeasDataToShow.NEVER;
            // Unchecking redraws with different UpdateView arguments than checking. The two calls
            // are not interchangeable.
            RollMapCtrl.UpdateView(false, true);
         }
      }

      // show defect data from SIS system
      private void CheckBoxSISDefects_CheckedChanged(object sender, RoutedEventArgs e)
      {
         // For the sporadic systems the box sense is inverted: IsChecked false means ALWAYS and
         // sets the show-good box, IsChecked true means NEVER and clears it. Init mirrors this,
         // checking the main box for NEVER or GOODONLY and the show-good box only for GOODONLY.
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxSISDefects.IsChecked == false)
            {
               // The show-good box is set before the mode is written. If its own handler runs on
               // this change, the assignment below runs after it and decides the final mode.
               CheckBoxSISDefectsShowGood.IsChecked = true;
               ((App) Application.Current).Configuration.SporadicSISDataToShow =
                  RollMapCtrl.SporadicSISDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               CheckBoxSISDefectsShowGood.IsChecked = false;
               if (CheckBoxSISDefectsShowGood.IsChecked == false)
               {
                  ((App) Application.Current).Configuration.SporadicSISDataToShow =
                     RollMapCtrl.SporadicSISDataToShow = MeasDataToShow.NEVER;
               }
               else if (CheckBoxSISDefectsShowGood.IsChecked == true)
               {
                  ((App) Application.Current).Configuration.SporadicSISDataToShow =
                     RollMapCtrl.SporadicSISDataToShow = MeasDataToShow.GOODONLY;
               }
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      /// <summary>
      /// Show-good box for SIS: IsChecked false writes ALWAYS and true writes NEVER, to both the
      /// configuration and the roll map, followed by a redraw.
      /// </summary>
      private void CheckBoxSISDefectsShowGood_CheckedChanged(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxSISDefectsShowGood.IsChecked == false)
            {
               ((App) Application.Current).Configuration.SporadicSISDataToShow =
                  RollMapCtrl.SporadicSISDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               ((App)Application.Current).Configuration.SporadicSISDataToShow = 
                  RollMapCtrl.SporadicSISDataToShow = MeasDataToShow.NEVER;
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      // show defect data from ICM system
      private void CheckBoxICMDefects_CheckedChanged(object sender, RoutedEventArgs e)
      {
         // Same inverted pattern as the SIS boxes, applied to the ICM show mode.
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxICMDefects.IsChecked == false)
            {
               CheckBoxICMDefectsShowGood.IsChecked = true;
               ((App)Application.Current).Configuration.SporadicICMDataToShow =
                  RollMapCtrl.SporadicICMDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               CheckBoxICMDefectsShowGood.IsChecked = false;
               if (CheckBoxICMDefectsShowGood.IsChecked == false)
               {
                 ((App)Application.Current).Configuration.SporadicICMDataToShow =
                     RollMapCtrl.SporadicICMDataToShow = MeasDataToShow.NEVER;
               }
               else if (CheckBoxICMDefectsShowGood.IsChecked == true)
               {
                  ((App)Application.Current).Configuration.SporadicICMDataToShow =
                     RollMapCtrl.SporadicICMDataToShow = MeasDataToShow.GOODONLY;
               }
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      /// <summary>
      /// ICM show-good box: IsChecked false gives ALWAYS and true gives NEVER.
      /// </summary>
      private void CheckBoxICMDefectsShowGood_CheckedChanged(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxICMDefectsShowGood.IsChecked == false)
            {
               ((App)Application.Current).Configuration.SporadicICMDataToShow =
                  RollMapCtrl.SporadicICMDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               ((App)Application.Current).Configuration.SporadicICMDataToShow =
                  RollMapCtrl.SporadicICMDataToShow = MeasDataToShow.NEVER;
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      // show defect data from barcode system
      private void CheckBoxBarcodeDefects_CheckedChanged(object sender, RoutedEventArgs e)
      {
         // Same inverted pattern, applied to the barcode show mode.
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxBarcodeDefects.IsChecked == false)
            {
               CheckBoxBarcodeDefectsShowGood.IsChecked = true;
               ((App) Application.Current).Configuration.SporadicBarcodeDataToShow =
                  RollMapCtrl.SporadicBarcodeDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               CheckBoxBarcodeDefectsShowGood.IsChecked = false;
               if (CheckBoxBarcodeDefectsShowGood.IsChecked == false)
               {
                  ((App) Application.Current).Configuration.SporadicBarcodeDataToShow =
                     RollMapCtrl.SporadicBarcodeDataToShow = MeasDataToShow.NEVER;
               }
               else if (CheckBoxBarcodeDefectsShowGood.IsChecked == true)
               {
                  ((App) Application.Current).Configuration.SporadicBarcodeDataToShow =
                     RollMapCtrl.SporadicBarcodeDataToShow = MeasDataToShow.GOODONLY;
               }
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      /// <summary>
      /// Barcode show-good box: IsChecked false gives ALWAYS and true gives NEVER.
      /// </summary>
      private void CheckBoxBarcodeDefectsShowGood_CheckedChanged(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxBarcodeDefectsShowGood.IsChecked == false)
            {
               ((App)Application.Current).Configuration.SporadicBarcodeDataToShow =
                  RollMapCtrl.SporadicBarcodeDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               ((App)Application.Current).Configuration.SporadicBarcodeDataToShow =
                  RollMapCtrl.SporadicBarcodeDataToShow = MeasDataToShow.NEVER;
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      // show defect data from SpectralColor (IncoCheck) system
      private void CheckBoxSpectralColorDefects_CheckedChanged(object sender, RoutedEventArgs e)
      {
         // Same inverted pattern, stored in the configuration and the roll map under the IncoCheck
         // show mode name.
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxSpectralColorDefects.IsChecked == false)
            {
               CheckBoxSpectralColorDefectsShowGood.IsChecked = true;
               ((App) Application.Current).Configuration.SporadicIncoCheckDataToShow =
                  RollMapCtrl.SporadicIncoCheckDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               CheckBoxSpectralColorDefectsShowGood.IsChecked = false;
               if (CheckBoxSpectralColorDefectsShowGood.IsChecked == false)
               {
                  ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow =
                     RollMapCtrl.SporadicIncoCheckDataToShow = MeasDataToShow.NEVER;
               }
               else if (CheckBoxSpectralColorDefectsShowGood.IsChecked == true)
               {
                  ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow =
                     RollMapCtrl.SporadicIncoCheckDataToShow = MeasDataToShow.GOODONLY;
               }
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      /// <summary>
      /// Spectral color show-good box: IsChecked false gives ALWAYS and true gives NEVER.
      /// </summary>
      private void CheckBoxSpectralColorDefectsShowGood_CheckedChanged(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxSpectralColorDefectsShowGood.IsChecked == false)
            {
               ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow =
                  RollMapCtrl.SporadicIncoCheckDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow =
                  RollMapCtrl.SporadicIncoCheckDataToShow = MeasDataToShow.NEVER;
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      // show defect data from RLM system
      private void CheckBoxRLMDefects_CheckedChanged(object sender, RoutedEventArgs e)
      {
         // Same inverted pattern, applied to the RLM show mode.
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxRLMDefects.IsChecked == false)
            {
               CheckBoxRLMDefectsShowGood.IsChecked = true;
               ((App) Application.Current).Configuration.SporadicRLMDataToShow =
                  RollMapCtrl.SporadicRLMDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               CheckBoxRLMDefectsShowGood.IsChecked = false;
               if (CheckBoxRLMDefectsShowGood.IsChecked == false)
               {
                  ((App)Application.Current).Configuration.SporadicRLMDataToShow =
                     RollMapCtrl.SporadicRLMDataToShow = MeasDataToShow.NEVER;
               }
               else if (CheckBoxRLMDefectsShowGood.IsChecked == true)
               {
                  ((App)Application.Current).Configuration.SporadicRLMDataToShow =
                     RollMapCtrl.SporadicRLMDataToShow = MeasDataToShow.GOODONLY;
               }
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }

      /// <summary>
      /// RLM show-good box: IsChecked false gives ALWAYS and true gives NEVER.
      /// </summary>
      private void CheckBoxRLMDefectsShowGood_CheckedChanged(object sender, RoutedEventArgs e)
      {
         if (RollMapCtrl != null)
         {
            //confusingly, "UNCHECKED" is Checked, and vice versa! But visually it is standard
            if (CheckBoxRLMDefectsShowGood.IsChecked == false)
            {
               ((App)Application.Current).Configuration.SporadicRLMDataToShow =
                  RollMapCtrl.SporadicRLMDataToShow = MeasDataToShow.ALWAYS;
            }
            else
            {
               ((App)Application.Current).Configuration.SporadicRLMDataToShow =
                  RollMapCtrl.SporadicRLMDataToShow = MeasDataToShow.NEVER;
            }
            RollMapCtrl.UpdateView(true, true);
         }
      }
      #endregion

      #region DefectDetailViewCtrl Event Handler
      /// <summary>
      /// Answers the detail view's request for the selected defect and its two neighbours of
      /// _selectedDefectGroup. It builds thumbnails for the neighbours and full class, position and
      /// value data for the selected defect, and places that defect on the scaled reference image
      /// in FormatOverviewCtrl. For example, keys {3, 2, 4} become indexes {2, 1, 3}.
      /// </summary>
      protected void DefectDetailView_RequestDefectInfosEvent(object sender, RequestDefectInfosEventArgs e)
      {
         // The view's keys are DefectsList indexes plus 1, key 0 meaning none; back to indexes, -1 meaning none.
         int[] defectIndex = e.DefectIndex.Select(k => k - 1).ToArray();

         if (_selectedDefectGroup != null)
         {
            // The view asks for [0] the selected defect, [1] the previous and [2] the next one.
            // -1 means empty.
            if (defectIndex.Length == 3)
            {
               List<TCDetailInfo> detailInfo = new List<TCDetailInfo>();

               // previous defect info (left thumbnail)
               if (defectIndex[1] != -1 && defectIndex[1] < _selectedDefectGroup.DefectsList.Count)
               {
                  TCDetailInfo info = new TCDetailInfo();

                  DefectData defectInfo = _selectedDefectGroup.DefectsList[defectIndex[1]];
                  if (defectInfo.ImageInfo != null)
                  {
                     PartVisInfo visualization = defectInfo.Visual(_selectedDefectGroup.VisRect);
                     if (visualization != null)
                     {
                        BitmapSource defectImage = ((App)Application.Current).DataServer.GetDefectBitmapArea(defectInfo, _selectedDefectGroup.VisRect);
                        if (defectImage != null)
                        {
                           info.DefectImage = defectImage;
                        }
                     }
                     detailInfo.Add(info);
                  }
                  else
                  {
                     detailInfo.Add(null);
                  }
               }
               else
               {
                  detailInfo.Add(null);
               }

               // selected defect info (main image and class info)
               if (defectIndex[0] < _selectedDefectGroup.DefectsList.Count)
               {
                  TCDetailInfo info = new TCDetailInfo();

                  DefectData defectInfo = _selectedDefectGroup.DefectsList[defectIndex[0]];

                  Dictionary<string,LaneDefData> partLanes = ((App)Application.Current).DataServer.GetLanes();
                  Rect reelPartRect = partLanes.Values.ElementAt(0).FullRect_LeftUpperOrigin;
                  Double partPartSean = partLanes.Values.ElementAt(0).Start_LeftUpperOrigin;
                  Double partReelEndX = partLanes.Values.ElementAt(0).End_LeftUpperOrigin;

                  
                  bool directionTurned = false; // no partActivation rotation for Shift Map refImages since they ARE rotated already

                  if (defectInfo.ImageInfo != null)
                  {
                     PartVisInfo visualization = defectInfo.Visual(_selectedDefectGroup.VisRect);
                     if (visualization != null)
                     {
                        BitmapSource referenceBitmapSource;
                        // Returns the defect crop and, through the out parameter, the matching
                        // reference crop. Each is set only when present, so missing bitmaps leave
                        // the detail's defaults.
                        BitmapSource defectImage = ((App)Application.Current).DataServer.GetDefectBitmapAreaWithRef(defectInfo, _selectedDefectGroup.VisRect,out referenceBitmapSource);
                        if (defectImage != null)
                        {
                           info.DefectImage = defectImage;
                        }

                        if (referenceBitmapSource != null)
                        {
                           info.RefImage = referenceBitmapSource;
                        }

                        // read views reference bitmap and defect coordinates
                        string refImageKey = defectInfo.ImageInfo.RefImgId;
                        // The reference image is scaled to the overview control's current image
                        // size, so the overlay coordinates computed next refer to the format, not
                        // to pixels.
                        BitmapSource reference = ((App)Application.Current).DataServer
                                                        .GetScaledReferenceBitmap(refImageKey,
                                                                                  directionTurned,
                                                                                  FormatOverviewCtrl.ImageCtrlWidth,
                                                                                  FormatOverviewCtrl.ImageCtrlHeight);
                        if (reference != null)
                        {
                           FormatOverviewCtrl.RefImageId = refImageKey;
                           FormatOverviewCtrl.RefImage = reference;
                           
                           if (directionTurned)
                           {
                              FormatOverviewCtrl.CoordsHeight = ((App) Application.Current).DataServer.GetFormatInfo().Width;
                              FormatOverviewCtrl.CoordsWidth = ((App) Application.Current).DataServer.GetFormatInfo().Length;
                           }
                           else
                           {
                              // Unrotated case: overview coordinates span the format width
                              // horizontally and the format length vertically.
                              FormatOverviewCtrl.CoordsWidth = ((App) Application.Current).DataServer.GetFormatInfo().Width;
                              FormatOverviewCtrl.CoordsHeight = ((App) Application.Current).DataServer.GetFormatInfo().Length;
                           }

                           // The defect's clip is rotated left if its visualization was turned,
                           // within the group's visual rect size, then shifted by that rect's
                           // origin into format coordinates, and finally converted to an integer
                           // rect within the format's width and length.
                           Rect rotatedVisSectionOverlay = ((App) Application.Current).DataServer.RotateClip(visualization.ImgClipCoords,
                                                                                                                                visualization.DirectionTurned
                                                                                                                                   ? ImageDataQuery.RotateClipDirection.left
                                                                                                                                   : ImageDataQuery.RotateClipDirection.no,
                                                                                                                                _selectedDefectGroup.VisRect.Width,
                                                                                                                                _selectedDefectGroup.VisRect.Height);

                           rotatedVisSectionOverlay.Offset(_selectedDefectGroup.VisRect.X, _selectedDefectGroup.VisRect.Y);

                           Int32Rect overlayImageCoords = ((App)Application.Current).DataServer.IntRotateClip(rotatedVisSectionOverlay,
                                                                                                                                 directionTurned
                                                                                                                                     ? ImageDataQuery.RotateClipDirection.left
                                                                                                                                     : ImageDataQuery.RotateClipDirection.no,
                                                                                                                                 ((App)Application.Current).DataServer.GetFormatInfo().Width,
                                                                                                                                 ((App)Application.Current).DataServer.GetFormatInfo().Length);

                           FormatOverviewCtrl.OverlayCoords = overlayImageCoords;
                        }
                        else
                        {
                           // Without a scaled reference image, or without a visualization, the
                           // overview is reset to its default instead of keeping a stale overlay.
                           FormatOverviewCtrl.SetToDefault();
                        }
                     }
                     else
                     {
                        FormatOverviewCtrl.SetToDefault();
                     }
                     // build ClassName String with ResourceId
                     string resourceForClassName = TransResStrings.GetRessourceForClassNameByString(defectInfo.ClassInfo.ClassName);
                     if ( resourceForClassName == null)
                     {
                        info.DefectClassLabel = defectInfo.ClassInfo.ClassName;
                     }
                     else
                     {
                        info.DefectClassLabel = FindResource(resourceForClassName).ToString();
                     }
                     // Positions are divided by the base unit divider and rounded to two decimals.
                     // With a divider of 1000, an AbsStart of 15250 becomes 15.25.
                     info.DefectGroupAbsStart = Math.Round(_selectedDefectGroup.AbsStart / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.DefectGroupAbsEnd = Math.Round(_selectedDefectGroup.AbsEnd / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     // The defect position is the midpoint of start and end and the length their
                     // difference. For start 100 and end 140 with divider 10 that gives 12 and 4.
                     info.DefectAbsPos = Math.Round((defectInfo.AbsStartPosition + defectInfo.AbsEndPosition) / 2 / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.DefectLength = Math.Round((defectInfo.AbsEndPosition - defectInfo.AbsStartPosition) / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     // DateTime.Parse has no catch in this handler, so a time string that does not
                     // parse ends the request with an exception.
                     info.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(defectInfo.Time));
                     info.LengthUnit = UnitDividers.GetFormatBaseUnit();
                     if (defectInfo.ClassInfo != null)
                     {
                        info.DefectLevel = defectInfo.ClassInfo.LevelClass;
                        info.DefectMagnitude = defectInfo.ClassInfo.Magnitude;

                        // Classes missing from the definitions keep QUANTITATIVE as the value type
                        // and get no color.
                        InspectionDefectClassDefinition definitions = ((App) Application.Current).DataServer.GetInspectionClassesDef();
                        InspectionValueDefClass.ValueType valueType = InspectionValueDefClass.ValueType.QUANTITATIVE;
                        ushort[] colorArray = null;
                        if (definitions != null)
                        {
                           if (definitions.AllDefClasses.ContainsKey(defectInfo.ClassInfo.ClassName))
                           {
                              valueType = definitions.AllDefClasses[defectInfo.ClassInfo.ClassName].ValType;
                              colorArray = definitions.AllDefClasses[defectInfo.ClassInfo.ClassName].VisColor;
                           }
                        }

                        // check what kind of data we have here
                        if (valueType == InspectionValueDefClass.ValueType.ORDINAL)
                        {
                           info.DefectValue = "";
                        }
                        else if (Double.IsInfinity(defectInfo.ClassInfo.CurrentValue) || Double.IsPositiveInfinity(defectInfo.ClassInfo.CurrentValue) ||
                                 defectInfo.ClassInfo.CurrentValue >= Single.MaxValue)
                        {
                           info.DefectValue = "∞";
                        }
                        else
                        {
                           // CROSSWISE values use width units, QUANTITATIVE values short length
                           // units, and any other type length units. The conversion also picks the
                           // display unit.
                           UnitDividers.ValUnitsType valueUnitType = UnitDividers.ValUnitsType.WIDTH;
                           if (valueType == InspectionValueDefClass.ValueType.CROSSWISE)
                           {
                              valueUnitType = UnitDividers.ValUnitsType.WIDTH;
                           }
                           else if (valueType == InspectionValueDefClass.ValueType.QUANTITATIVE)
                           {
                              valueUnitType = UnitDividers.ValUnitsType.SHORTLENGTH;
                           }
                           else
                           {
                              valueUnitType = UnitDividers.ValUnitsType.LENGTH;
                           }

                           double displayValue;
                           string displayUnit;
                           UnitDividers.CalcValueAndUnit(defectInfo.ClassInfo.CurrentValue, valueUnitType, out displayValue, out displayUnit);

                           // Display formats: above 10 uses G0, so 12.5 gives "12.5"; below 0.4,
                           // including negatives, uses N3, so 0.12345 gives "0.123"; otherwise G2,
                           // so 3.14159 gives "3.1". Decimal separators follow the current
                           // culture.
                           if (displayValue > 10)
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("G0"), displayUnit);
                           }
                           else if (displayValue < 0.4)
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("N3"), displayUnit);
                           }
                           else
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("G2"), displayUnit);
                           }
                        }
                        info.DefectVisColor = colorArray;

                        // The features are shown under translated names and only for keys that the
                        // class definition declares.
                        info.Features = CreateFeatureDict(defectInfo.ClassInfo, definitions);
                     }
                     detailInfo.Add(info);
                  }
                  else
                  {
                     // build ClassName String with ResourceId
                     string resourceForClassName = TransResStrings.GetRessourceForClassNameByString(defectInfo.ClassInfo.ClassName);
                     if ( resourceForClassName == null)
                     {
                        info.DefectClassLabel = defectInfo.ClassInfo.ClassName;
                     }
                     else
                     {
                        info.DefectClassLabel = FindResource(resourceForClassName).ToString();
                     }
                     info.DefectGroupAbsStart = Math.Round(_selectedDefectGroup.AbsStart / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.DefectGroupAbsEnd = Math.Round(_selectedDefectGroup.AbsEnd / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.DefectAbsPos = Math.Round((defectInfo.AbsStartPosition + defectInfo.AbsEndPosition) / 2 / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.DefectLength = Math.Round((defectInfo.AbsEndPosition - defectInfo.AbsStartPosition) / UnitDividers.GetFormatBaseUnitDivider(), 2);
                     info.Time = DateTimeFormat.GetFormattedTimeString(DateTime.Parse(defectInfo.Time));
                     info.LengthUnit = UnitDividers.GetFormatBaseUnit();

                     if (defectInfo.ClassInfo != null)
                     {
                        info.DefectLevel = defectInfo.ClassInfo.LevelClass;
                        info.DefectMagnitude = defectInfo.ClassInfo.Magnitude;

                        InspectionDefectClassDefinition definitions = ((App) Application.Current).DataServer.GetInspectionClassesDef();
                        InspectionValueDefClass.ValueType valueType = InspectionValueDefClass.ValueType.QUANTITATIVE;
                        ushort[] colorArray = null;
                        if (definitions != null)
                        {
                           if (definitions.AllDefClasses.ContainsKey(defectInfo.ClassInfo.ClassName))
                           {
                              valueType = definitions.AllDefClasses[defectInfo.ClassInfo.ClassName].ValType;
                              colorArray = definitions.AllDefClasses[defectInfo.ClassInfo.ClassName].VisColor;
                           }
                        }

                        // check what kind of data we have here
                        if (valueType == InspectionValueDefClass.ValueType.ORDINAL)
                        {
                           info.DefectValue = "";
                        }
                        else if (Double.IsInfinity(defectInfo.ClassInfo.CurrentValue) || Double.IsPositiveInfinity(defectInfo.ClassInfo.CurrentValue) ||
                                 defectInfo.ClassInfo.CurrentValue >= Single.MaxValue)
                        {
                           info.DefectValue = "∞";
                        }
                        else
                        {
                           UnitDividers.ValUnitsType valueUnitType = UnitDividers.ValUnitsType.WIDTH;
                           if (valueType == InspectionValueDefClass.ValueType.CROSSWISE)
                           {
                              valueUnitType = UnitDividers.ValUnitsType.WIDTH;
                           }
                           else if (valueType == InspectionValueDefClass.ValueType.QUANTITATIVE)
                           {
                              valueUnitType = UnitDividers.ValUnitsType.SHORTLENGTH;
                           }
                           else
                           {
                              valueUnitType = UnitDividers.ValUnitsType.LENGTH;
                           }

                           double displayValue;
                           string displayUnit;
                           UnitDividers.CalcValueAndUnit(defectInfo.ClassInfo.CurrentValue, valueUnitType, out displayValue, out displayUnit);

                           if (displayValue > 10)
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("G0"), displayUnit);
                           }
                           else if (displayValue < 0.4)
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("N3"), displayUnit);
                           }
                           else
                           {
                              info.DefectValue = string.Format("{0} {1}", displayValue.ToString("G2"), displayUnit);
                           }
                        }
                        info.DefectVisColor = colorArray;

                        info.Features = CreateFeatureDict(defectInfo.ClassInfo, definitions);
                     }
                     detailInfo.Add(info);

                     // still, we have to calculate the coordinates for the overview image.
                     // (We take the reference image)

                     string refImageKey = defectInfo.RefImgId;
                     BitmapSource reference = ((App)Application.Current).DataServer
                                                    .GetScaledReferenceBitmap(refImageKey,
                                                                              directionTurned,
                                                                              FormatOverviewCtrl.ImageCtrlWidth,
                                                                              FormatOverviewCtrl.ImageCtrlHeight);
                     if (reference != null)
                     {
                        FormatOverviewCtrl.RefImageId = refImageKey;
                        FormatOverviewCtrl.RefImage = reference;

                        if (directionTurned)
                        {
                           FormatOverviewCtrl.CoordsHeight = ((App)Application.Current).DataServer.GetFormatInfo().Width;
                           FormatOverviewCtrl.CoordsWidth = ((App)Application.Current).DataServer.GetFormatInfo().Length;
                        }
                        else
                        {
                           FormatOverviewCtrl.CoordsWidth = ((App)Application.Current).DataServer.GetFormatInfo().Width;
                           FormatOverviewCtrl.CoordsHeight = ((App)Application.Current).DataServer.GetFormatInfo().Length;
                        }

                        // The defect section, given with an upper-left origin within the group's
                        // visual rect, goes through RotateClip without rotation and then through
                        // IntRotateClip into integer format coordinates.
                        Rect rotatedFirstDefectRect = ((App)Application.Current).DataServer.RotateClip(defectInfo.Section_UpperLeftOrigin(_selectedDefectGroup.VisRect),
                                                                                                                         ImageDataQuery.RotateClipDirection.no,
                                                                                                                         _selectedDefectGroup.VisRect.Width,
                                                                                                                         _selectedDefectGroup.VisRect.Height);


                        Int32Rect overlayDefectCoords = ((App)Application.Current).DataServer.IntRotateClip(rotatedFirstDefectRect,
                                                                                                                              directionTurned
                                                                                                                                  ? ImageDataQuery.RotateClipDirection.left
                                                                                                                                  : ImageDataQuery.RotateClipDirection.no,
                                                                                                                              ((App)Application.Current).DataServer.GetFormatInfo().Width,
                                                                                                                              ((App)Application.Current).DataServer.GetFormatInfo().Length);
                        FormatOverviewCtrl.OverlayCoords = overlayDefectCoords;
                     }
                     else
                     {
                        // no coordinates avaiable, set to default. (e.g., because of missing images)
                        FormatOverviewCtrl.SetToDefault();
                     }
                  }
               }
               else
               {
                  // If the selected index is out of range, the detail slot stays empty and the
                  // overview is reset.
                  detailInfo.Add(null);
                  FormatOverviewCtrl.SetToDefault();
               }

               // next defect info (right thumbnail)
               if (defectIndex[2] != -1 && defectIndex[2] < _selectedDefectGroup.DefectsList.Count)
               {
                  TCDetailInfo info = new TCDetailInfo();

                  DefectData defectInfo = _selectedDefectGroup.DefectsList[defectIndex[2]];
                  if (defectInfo.ImageInfo != null)
                  {
                     PartVisInfo visualization = defectInfo.Visual(_selectedDefectGroup.VisRect);
                     if (visualization != null)
                     {
                        BitmapSource defectImage = ((App)Application.Current).DataServer.GetDefectBitmapArea(defectInfo, _selectedDefectGroup.VisRect);
                        if (defectImage != null)
                        {
                           info.DefectImage = defectImage;
                        }
                     }

                     detailInfo.Add(info);
                  }
                  else
                  {
                     detailInfo.Add(null);
                  }
               }
               else
               {
                  detailInfo.Add(null);
               }

               // The entries go back in the order of the request: selected, previous, next.
               detailInfo.Reverse(0, 2);
               // The list always holds three entries, some possibly null, so the view can rely on
               // fixed positions.
               DefectDetailView.DetailInfo = detailInfo;
            }
            else
            {
               // A request that does not carry exactly three indexes leaves the detail view as it
               // is and resets only the overview.
               FormatOverviewCtrl.SetToDefault();
            }
         }
         else
         {
            FormatOverviewCtrl.SetToDefault();
         }
         // Update runs on every path, so each reset or new overlay becomes visible at once.
         FormatOverviewCtrl.Update();
      }
      #endregion
      
      #region Multiselect
      /// <summary>
      /// While multiselect is on, navigation and both edit buttons are disabled. Unchecking
      /// re-enables only the scroll buttons; the status and delete buttons come back through later
      /// selection events.
      /// </summary>
      private void ButtonMultiSelect_Checked(object sender, RoutedEventArgs e)
      {
         RollMapCtrl.IsMultiSelect = true;

         ButtonScrollUp.IsEnabled = false;
         ButtonScrollDown.IsEnabled = false;
         ButtonScrollLeft.IsEnabled = false;
         ButtonScrollRight.IsEnabled = false;
         ButtonDefectStatus.IsEnabled = false;
         ButtonDeleteMacu.IsEnabled = false;
      }

      private void ButtonMultiSelect_Unchecked(object sender, RoutedEventArgs e)
      {
         RollMapCtrl.IsMultiSelect = false;
         ButtonScrollUp.IsEnabled = true;
         ButtonScrollDown.IsEnabled = true;
         ButtonScrollLeft.IsEnabled = true;
         ButtonScrollRight.IsEnabled = true;
      }
      #endregion

      #region Handle ComboBox Events
      /// <summary>
      /// Reacts only after Init and only to string items, which Init fills with the two
      /// ThresholdMode names, so Enum.Parse gets a known name. The new mode is stored in the
      /// configuration before the filter is rebuilt, which then loads that mode's thresholds.
      /// </summary>
      private void ComboBoxThresholdMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (_isInitialized)
         {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
               if (e.AddedItems[0] != null)
               {
                  if (e.AddedItems[0].GetType() == typeof (string))
                  {
                     ((App)Application.Current).Configuration.DefectLevelThresholdMode = (DefectLevelClassData.ThresholdMode)Enum.Parse(typeof (DefectLevelClassData.ThresholdMode),e.AddedItems[0].ToString());

                     UpdateDefectFilterCtrl();
                  }
               }
            }
         }
      }

      private void ComboBoxThresholdMode_DropDownClosed(object sender, EventArgs e)
      {
         RootGrid.Focusable = false;
         Keyboard.Focus(RootGrid);
      }
      #endregion

      #region Helper Methods
      /// <summary>
      /// Runs only when the save checkbox is ticked. Each class's current thresholds are written
      /// into the dictionary of the active mode, magnitude or value, which is created when missing.
      /// Existing entries are overwritten and new classes added, so the other mode's saved set
      /// stays untouched.
      /// </summary>
      private void SaveDefectClassThresholds()
      {
         // Update filter settings
         if (CheckboxSaveThresholds.IsChecked == true)
         {
            // update the defect thresholds - creating the dictionary if necessary
            foreach (string className in DefectFilterCtrl.DefectClassInfos.Keys)
            {
               if (((App)Application.Current).Configuration.DefectLevelThresholdMode == DefectLevelClassData.ThresholdMode.Magnitude)
               {
                  if (((App)Application.Current).Configuration.DefectClassMagnitudeThresholds == null)
                  {
                     ((App) Application.Current).Configuration.DefectClassMagnitudeThresholds =
                        new Dictionary<string, double[]>();
                  }
                  if (((App) Application.Current).Configuration.DefectClassMagnitudeThresholds.ContainsKey(className))
                  {
                     ((App) Application.Current).Configuration.DefectClassMagnitudeThresholds[className] =
                        DefectFilterCtrl.DefectClassInfos[className].DefectClassThresholds;
                  }
                  else
                  {
                     ((App) Application.Current).Configuration.DefectClassMagnitudeThresholds.Add(className,
                                                                                                   DefectFilterCtrl.
                                                                                                      DefectClassInfos[
                                                                                                         className].
                                                                                                      DefectClassThresholds);
                  }
               }
               else
               {
                  if (((App)Application.Current).Configuration.DefectClassValueThresholds == null)
                  {
                     ((App)Application.Current).Configuration.DefectClassValueThresholds = new Dictionary<string, double[]>();
                  }
                  if (((App)Application.Current).Configuration.DefectClassValueThresholds.ContainsKey(className))
                  {
                     ((App)Application.Current).Configuration.DefectClassValueThresholds[className] = DefectFilterCtrl.DefectClassInfos[className].DefectClassThresholds;
                  }
                  else
                  {
                     ((App)Application.Current).Configuration.DefectClassValueThresholds.Add(className, DefectFilterCtrl.DefectClassInfos[className].DefectClassThresholds);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Fills the defect filter with one entry per defect class of the reel, with the thresholds
      /// of the active threshold mode: the saved ones, else (as at reel load) 50/70 for magnitude
      /// or two thresholds from the class's min/max values. Once the screen is initialised the
      /// roll map is recalculated with them.
      /// </summary>
      private void UpdateDefectFilterCtrl()
      {
         Dictionary<string, DefectClassInfo> infos = new Dictionary<string, DefectClassInfo>();
         InspectionDefectClassDefinition definitions = ((App)Application.Current).DataServer.GetInspectionClassesDef();
         if (definitions != null)
         {
            // The mode decides both the source of saved thresholds and whether per-class min and
            // max values are loaded at all. In magnitude mode the range stays 0 to 100.
            bool magnitude = ((App)Application.Current).Configuration.DefectLevelThresholdMode == DefectLevelClassData.ThresholdMode.Magnitude;
            Dictionary<string, double[]> saved = magnitude ? ((App)Application.Current).Configuration.DefectClassMagnitudeThresholds : ((App)Application.Current).Configuration.DefectClassValueThresholds;
            Dictionary<string, double[]> minMax = magnitude ? null : ((App)Application.Current).DataServer.GetDefectMinMaxValues();
            foreach (KeyValuePair<string, InspectionDefClass> defClass in definitions.AllDefClasses)
            {
               double min = 0.0, max = 100.0, divider = 1.0;
               string unit = string.Empty;
               double[] thresholds = null;
               if (!magnitude)
               {
                  // A min/max entry is used only when it holds at least two values, taken as min
                  // then max. With none, value mode falls back to thresholds {0, 100}.
                  if (minMax != null && minMax.ContainsKey(defClass.Key) && minMax[defClass.Key] != null && minMax[defClass.Key].Length >= 2)
                  {
                     min = minMax[defClass.Key][0];
                     max = minMax[defClass.Key][1];
                     thresholds = FilterUtilities.GetTwoThresholdsFromDefectMinMaxValue(minMax[defClass.Key], defClass.Value.ValOrientation == InspectionValueDefClass.ValueOrientation.positive);
                  }
                  // ORDINAL classes keep an empty unit and a divider of 1. CROSSWISE classes use
                  // width units and every other type length units.
                  if (defClass.Value.ValType != InspectionValueDefClass.ValueType.ORDINAL)
                     UnitDividers.GetUnitAndDivider(defClass.Value.ValType == InspectionValueDefClass.ValueType.CROSSWISE ? UnitDividers.ValUnitsType.WIDTH : UnitDividers.ValUnitsType.LENGTH, out unit, out divider);
               }
               // Saved thresholds with at least two values override both the computed and the
               // default ones. For example, a saved {30, 60} in magnitude mode replaces the
               // default {50, 70}.
               if (saved != null && saved.ContainsKey(defClass.Key) && saved[defClass.Key] != null && saved[defClass.Key].Length >= 2)
                  thresholds = saved[defClass.Key];
               if (thresholds == null)
                  thresholds = magnitude ? new double[] { 50.0, 70.0 } : new double[] { min, max };
               infos.Add(defClass.Key, new DefectClassInfo(defClass.Key, defClass.Value.VisColor, thresholds, min, max, unit, divider));
            }
         }
         DefectFilterCtrl.DefectClassInfos = infos;
         // Edit permission is copied from the roll map, so Init must set RollMapCtrl.IsEditAllowed
         // before calling this method.
         DefectFilterCtrl.IsEditAllowed = RollMapCtrl.IsEditAllowed;
         DefectFilterCtrl.UpdateDisplay();
         DefectFilterCtrl_ValueChangedEvent(this, EventArgs.Empty);
      }

      /// <summary>
      /// Builds label to value pairs for a defect's features. Only keys that the class definition
      /// lists for that class are included. Labels and ORDINAL or NOMINAL values are translated
      /// through resources when a mapping exists. QUANTITATIVE values use three decimals, so
      /// 1.23456 gives "1.235". Other value types give an empty value string. With no definitions
      /// the result is empty. When two features translate to the same label, the first one wins.
      /// </summary>
      private Dictionary<string,string> CreateFeatureDict(DefectClassData defClassData, InspectionDefectClassDefinition defClassDef)
      {
         Dictionary<string, string> resultDict = new Dictionary<string, string>();

         if (defClassData.Features != null)
         {
            string keyString;
            string valueString;
            if (defClassDef != null)
            {
               foreach (string key in defClassData.Features.Keys)
               {
                  // get description 
                  if (defClassDef.AllDefClasses.ContainsKey(defClassData.ClassName))
                  {
                     if (defClassDef.AllDefClasses[defClassData.ClassName].Features.ContainsKey(key))
                     {
                        keyString = string.Empty;
                        valueString = string.Empty;
                        string resource = TransResStrings.GetRessourceForFeatureByString(key);
                        if (resource != null)
                        {
                           keyString = string.Format("{0}", FindResource(resource).ToString());
                        }
                        else
                        {
                           keyString = key;
                        }

                        // get value
                        InspectionValueDefClass.ValueType valueType = defClassDef.AllDefClasses[defClassData.ClassName].Features[key].ValType;
                        switch (valueType)
                        {
                           case InspectionValueDefClass.ValueType.ORDINAL:
                              resource = TransResStrings.GetRessourceForFeatureByString(defClassData.Features[key].StringValue);
                              if (resource != null)
                              {
                                 valueString = string.Format("{0}", FindResource(resource).ToString());
                              }
                              else
                              {
                                 valueString = defClassData.Features[key].StringValue;
                              }
                              break;
                           case InspectionValueDefClass.ValueType.NOMINAL:
                              resource = TransResStrings.GetRessourceForFeatureByString(defClassData.Features[key].StringValue);
                              if (resource != null)
                              {
                                 valueString = string.Format("{0}", FindResource(resource).ToString());
                              }
                              else
                              {
                                 valueString = defClassData.Features[key].StringValue;
                              }
                              break;
                           case InspectionValueDefClass.ValueType.QUANTITATIVE:
                              resource = TransResStrings.GetRessourceForFeatureByString(defClassData.Features[key].StringValue);
                              double quanVal = defClassData.Features[key].CurrentValue;
                              valueString = quanVal.ToString("0.000");
                              break;
                           default:
                              break;
                        }

                        // only add if the key-value-pair is correct
                        if (keyString != null && valueString != null)
                        {
                           if (! resultDict.ContainsKey(keyString))
                           {
                              resultDict.Add(keyString, valueString);
                           }
                        }
                     }
                  }
               }
            }
         }
         return resultDict;
      }
      #endregion

      #region Interface
      /// <summary>
      /// Prepares the screen for the current reel: it clears old detail and overview state, wires
      /// the roll map to the data server and status controls, applies the stored show modes to both
      /// map and checkboxes, sets visibility by available data and user rights, then fills the
      /// threshold mode box and filter. isReload is not read.
      /// </summary>
      public void Init(bool isReload)
      {
         try
         {
            // Cleared first so that the filter and combo events raised during setup are ignored.
            _isInitialized = false;

            ButtonDefectFilter.IsChecked = true;
            CanvasFilterDefects.Visibility = Visibility.Collapsed;

            DefectDetailView.DetailInfo = null;

            FormatOverviewCtrl.ClearOverlay();
            FormatOverviewCtrl.ClearRefImage();

            // The roll map stays hidden while its properties are changed and is shown again once
            // all settings are in place.
            RollMapCtrl.Visibility = Visibility.Hidden;

            RollMapCtrl.Dataserver = ((App)Application.Current).DataServer;
            RollMapCtrl.StatusCtrlTotal = ReelStatusCtrlTotal;
            RollMapCtrl.StatusCtrlLane = LaneStatusCtrl;
            RollMapCtrl.TCDataToShow = ((App) Application.Current).Configuration.TCDataToShow;
            RollMapCtrl.SporadicSISDataToShow = ((App)Application.Current).Configuration.SporadicSISDataToShow;
            RollMapCtrl.SporadicICMDataToShow = ((App) Application.Current).Configuration.SporadicICMDataToShow;
            RollMapCtrl.SporadicBarcodeDataToShow = ((App)Application.Current).Configuration.SporadicBarcodeDataToShow;
            RollMapCtrl.SporadicIncoCheckDataToShow = ((App)Application.Current).Configuration.SporadicIncoCheckDataToShow;
            RollMapCtrl.TimeFormat = ((App)Application.Current).Configuration.TimeFormat;

            // TC uses the plain sense here, where checked means ALWAYS or GOODONLY. The sporadic
            // boxes below use the inverted sense, so a stored NEVER shows them checked.
            CheckBoxTCDefects.IsChecked = (((App)Application.Current).Configuration.TCDataToShow == MeasDataToShow.ALWAYS) ||
                                          (((App)Application.Current).Configuration.TCDataToShow == MeasDataToShow.GOODONLY );

            CheckBoxSISDefects.IsChecked = ( ((App)Application.Current).Configuration.SporadicSISDataToShow == MeasDataToShow.NEVER) || 
                                           ( ((App)Application.Current).Configuration.SporadicSISDataToShow == MeasDataToShow.GOODONLY );
            CheckBoxSISDefectsShowGood.IsChecked = (((App)Application.Current).Configuration.SporadicSISDataToShow == MeasDataToShow.GOODONLY );

            CheckBoxICMDefects.IsChecked = ( ((App)Application.Current).Configuration.SporadicICMDataToShow == MeasDataToShow.NEVER ) ||
                                           ( ((App)Application.Current).Configuration.SporadicICMDataToShow == MeasDataToShow.GOODONLY );
            CheckBoxICMDefectsShowGood.IsChecked = (((App)Application.Current).Configuration.SporadicICMDataToShow == MeasDataToShow.GOODONLY );

            CheckBoxSpectralColorDefects.IsChecked = (((App)Application.Current).Configuration.SporadicIncoCheckDataToShow == MeasDataToShow.NEVER) ||
                                                     (((App)Application.Current).Configuration.SporadicIncoCheckDataToShow == MeasDataToShow.GOODONLY);
            CheckBoxSpectralColorDefectsShowGood.IsChecked = (((App) Application.Current).Configuration.SporadicIncoCheckDataToShow == MeasDataToShow.GOODONLY);

            CheckBoxBarcodeDefects.IsChecked = (((App)Application.Current).Configuration.SporadicBarcodeDataToShow == MeasDataToShow.NEVER) ||
                                               (((App)Application.Current).Configuration.SporadicBarcodeDataToShow == MeasDataToShow.GOODONLY);
            CheckBoxBarcodeDefectsShowGood.IsChecked = (((App)Application.Current).Configuration.SporadicBarcodeDataToShow == MeasDataToShow.GOODONLY);

            CheckBoxRLMDefects.IsChecked = (((App)Application.Current).Configuration.SporadicRLMDataToShow == MeasDataToShow.NEVER) || 
                                           (((App)Application.Current).Configuration.SporadicRLMDataToShow == MeasDataToShow.GOODONLY);
            CheckBoxRLMDefectsShowGood.IsChecked = (((App)Application.Current).Configuration.SporadicRLMDataToShow == MeasDataToShow.GOODONLY);

            // Each system's main checkbox is visible only when the data server reports data for
            // that system.
            if (((App) Application.Current).DataServer.IsSISDataAvailable())
            {
               CheckBoxSISDefects.Visibility = Visibility.Visible; 
            }
            else
            {
               CheckBoxSISDefects.Visibility = Visibility.Collapsed; 
            }
            if (((App) Application.Current).DataServer.IsICMDataAvailable())
            {
               CheckBoxICMDefects.Visibility = Visibility.Visible; 
            }
            else
            {
               CheckBoxICMDefects.Visibility = Visibility.Collapsed; 
            }
            if (((App)Application.Current).DataServer.IsBarcodeDataAvailable())
            {
               CheckBoxBarcodeDefects.Visibility = Visibility.Visible; 
            }
            else
            {
               CheckBoxBarcodeDefects.Visibility = Visibility.Collapsed; 
            }
            if (((App)Application.Current).DataServer.IsSpectralColorDataAvailable())
            {
               CheckBoxSpectralColorDefects.Visibility = Visibility.Visible; 
            }
            else
            {
               CheckBoxSpectralColorDefects.Visibility = Visibility.Collapsed; 
            }
            if (((App)Application.Current).DataServer.IsRLMDataAvailable())
            {
               CheckBoxRLMDefects.Visibility = Visibility.Visible; 
            }
            else
            {
               CheckBoxRLMDefects.Visibility = Visibility.Collapsed; 
            }
            // TC data controls both status controls and the TC checkbox. The format overview
            // column regains its design width only when a reel reference image also exists, and is
            // set to 0 otherwise.
            if (((App) Application.Current).DataServer.IsTCDataAvailable())
            {
               ReelStatusCtrlTotal.Visibility = Visibility.Visible;
               LaneStatusCtrl.Visibility = Visibility.Visible;
               CheckBoxTCDefects.Visibility = Visibility.Visible;

               if (((App)Application.Current).DataServer.IsReelReferenceImageAvailable())
               {
                  ColumnFormatOverview.Width = new GridLength(_columnFormatOverviewWidth);
               }
               else
               {
                  ColumnFormatOverview.Width = new GridLength(0);
               }
            }
            else
            {
               ReelStatusCtrlTotal.Visibility = Visibility.Collapsed;
               LaneStatusCtrl.Visibility = Visibility.Collapsed;
               CheckBoxTCDefects.Visibility = Visibility.Collapsed;
               ColumnFormatOverview.Width = new GridLength(0);
            }
            // Editing is allowed only in the edit sub-application for a logged-in user with the
            // edit-reel right. Every other case hides the edit buttons and collapses the filter
            // row.
            if (((App)Application.Current).Configuration.LoggedUser != null)
            {
               if (((App) Application.Current).Configuration.ActualSubapp == App.EditView)
               {
                  if (((App) Application.Current).Configuration.LoggedUser.has_RIGHT_EDITREEL_EDITMODE())
                  {
                     RollMapCtrl.IsEditAllowed = true;
                     ButtonDefectStatus.Visibility = Visibility.Visible;
                     ButtonDeleteMacu.Visibility = Visibility.Visible;
                     ButtonMultiSelect.Visibility = Visibility.Visible;
                     ColumnDefectFilter.Height = new GridLength(_buttonHeight);
                  }
                  else
                  {
                     RollMapCtrl.IsEditAllowed = false;
                     ButtonDefectStatus.Visibility = Visibility.Collapsed;
                     ButtonDeleteMacu.Visibility = Visibility.Collapsed;
                     ButtonMultiSelect.Visibility = Visibility.Collapsed;
                     ColumnDefectFilter.Height = new GridLength(0);
                  }
               }
               else
               {
                  RollMapCtrl.IsEditAllowed = false;
                  ButtonDefectStatus.Visibility = Visibility.Collapsed;
                  ButtonDeleteMacu.Visibility = Visibility.Collapsed;
                  ButtonMultiSelect.Visibility = Visibility.Collapsed;
                  ColumnDefectFilter.Height = new GridLength(0);
               }
            }
            else
            {
               RollMapCtrl.IsEditAllowed = false;
               ButtonDefectStatus.Visibility = Visibility.Collapsed;
               ButtonDeleteMacu.Visibility = Visibility.Collapsed;
               ButtonMultiSelect.Visibility = Visibility.Collapsed;
               ColumnDefectFilter.Height = new GridLength(0);
            }
            // Both action buttons start disabled until a defect or waste area selection enables
            // them.
            ButtonDefectStatus.IsEnabled = false;
            ButtonDeleteMacu.IsEnabled = false;
            
            RollMapCtrl.IsTouchHandling = ((App) Application.Current).Configuration.UseTouchpad;
            RollMapCtrl.Visibility = Visibility.Visible;

            // Filling and selecting the combo raises SelectionChanged while _isInitialized is
            // still false, so that event is ignored. The filter is built for the configured mode
            // by the call that follows.
            ComboBoxThresholdMode.Items.Clear();
            ComboBoxThresholdMode.Items.Add(DefectLevelClassData.ThresholdMode.Magnitude.ToString());
            ComboBoxThresholdMode.Items.Add(DefectLevelClassData.ThresholdMode.Value.ToString());
            ComboBoxThresholdMode.SelectedItem = ((App)Application.Current).Configuration.DefectLevelThresholdMode.ToString();

            UpdateDefectFilterCtrl();

            FormatOverviewCtrl.SetToDefault();
            // Set only after every step succeeded, so the threshold handlers become active only on
            // a fully set up screen.
            _isInitialized = true;
         }
         catch (Exception e2)
         {
            // On any failure the exception text is shown in a warning box and _isInitialized stays
            // false, which leaves the filter and threshold mode handlers inactive.
            TouchMessageBox.Show(this.FindResource("UnableFormatImage").ToString() + ": \r\n\r\n" + e2.ToString(), this.FindResource("SyraTroScreen").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, false, true, "");
         }
      }
      #endregion
   }
}
