/*
 * Shows one spectral color measurement in a window, together with its reference and defect images.
 * The caller assigns DetailInfo and then calls UpdateView. UpdateView fills the Delta E, Lab,
 * density, dot gain and opacity labels and paints nominal and actual color swatches. It then
 * copies both images out of DetailInfo into fields and shows them. The picture set in the XAML is
 * kept at construction and takes the place of any image that is missing or cannot be shown.
 * SpectralColorDetailInfo also orders measurements by Delta E.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyraTro.Logging;

namespace SyraTro.HMI.DefectDetailView
{
  /// <summary>
  /// Interaktionslogik für IncoCheckDataView.xaml
  /// </summary>
  public partial class IncoCheckDataView : Window
  {
    /// <summary>
    /// Images taken from DetailInfo on the last UpdateView; null means none, and ShowImages then
    /// falls back to the default picture.
    /// </summary>
    private BitmapSource _defectImage;
    private BitmapSource _referenceImage;
    private ImageSource _defaultBackground;

    public IncoCheckDataView()
    {
      InitializeComponent();

      // Captured before any update replaces ImageSpot.Source, so it keeps whatever picture the
      // XAML set and can be restored later.
      _defaultBackground = ImageSpot.Source;
    }

    public SpectralColorDetailInfo DetailInfo { get; set; }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Sets _referenceImage to DetailInfo.RefImage, or to null when DetailInfo or its image is
    /// missing; on an exception it logs the error and also leaves null.
    /// </summary>
    private void CreateReferenceImage()
    {
      try
      {
        if (DetailInfo != null)
        {
          if (DetailInfo.RefImage != null)
          {
            _referenceImage = DetailInfo.RefImage;
            return;
          }
        }

        _referenceImage = null;
      }
      catch (Exception ex)
      {
        Log.Save(Log.LogType.File, Log.LogLevel.Error, this, "CreateReferenceImage", ex.ToString());
        _referenceImage = null;
      }
    }

    /// <summary>
    /// Same pattern as CreateReferenceImage for the defect image, except that exceptions are not
    /// logged.
    /// </summary>
    private void CreateDefectImages()
    {
      try
      {
        if (DetailInfo != null)
        {
          if (DetailInfo.DefectImage != null)
          {
            _defectImage = DetailInfo.DefectImage;
            return;
          }
        }

        _defectImage = null;
      }
      catch
      {
        _defectImage = null;
      }
    }

    /// <summary>
    /// Each image is wrapped in a CroppedBitmap with no SourceRect set, so the whole bitmap is
    /// shown. If anything throws, both image controls go back to the default picture.
    /// </summary>
    private void ShowImages()
    {
      try
      {
        if (_referenceImage != null)
        {
          CroppedBitmap croppedBmp = new CroppedBitmap();
          croppedBmp.BeginInit();
          croppedBmp.Source = _referenceImage;
          croppedBmp.EndInit();
          ImageReference.Source = croppedBmp;
        }
        else
          ImageReference.Source = _defaultBackground;

        if (_defectImage != null)
        {
          CroppedBitmap croppedBmp = new CroppedBitmap();
          croppedBmp.BeginInit();
          croppedBmp.Source = _defectImage;
          croppedBmp.EndInit();
          ImageSpot.Source = croppedBmp;
        }
        else
          ImageSpot.Source = _defaultBackground;
      }
      catch
      {
        ImageReference.Source = _defaultBackground;
        ImageSpot.Source = _defaultBackground;
      }
    }

    /// <summary>
    /// Each label is written on every call, so a value missing from DetailInfo shows as blank
    /// rather than keeping the previous measurement's value. Exceptions are swallowed, so whatever
    /// was written before a failure stays on screen.
    /// </summary>
    public void UpdateView()
    {
      try
      {
        if (DetailInfo != null)
        {
          LabelTime.Content = DetailInfo.Time;

          LabelGroupPosition.Content = DetailInfo.GroupPosition;
          // The warning icon is visible only when the plausibility check failed; Hidden still
          // keeps its layout space.
          if (!DetailInfo.PlausiCheck)
            PlausiCheckIcon.Visibility = Visibility.Visible;
          else
            PlausiCheckIcon.Visibility = Visibility.Hidden;

          // The caption comes from a string resource; FindResource throws if the key is missing,
          // which ends the update through the catch below.
          LabelDeltaEMethod.Content = (string)this.FindResource("WebMLabelDeltaEM") + ": " + DetailInfo.Method;

          // NaN marks a value that was not measured and shows as an empty label; other values are
          // rounded to two decimals, e.g. 1.234 gives 1.23.
          if (double.IsNaN(DetailInfo.DeltaE))
            LabelDeltaE.Content = string.Empty;
          else
            LabelDeltaE.Content = Math.Round(DetailInfo.DeltaE, 2).ToString();
          if (double.IsNaN(DetailInfo.Tolerance))
            LabelToleranz.Content = string.Empty;
          else
            LabelToleranz.Content = Math.Round(DetailInfo.Tolerance, 2).ToString();

          // Lab arrays are used only with exactly three entries, L, a and b. Actual values are
          // shown only with valid nominal ones, because the differences are actual minus nominal:
          // actual L 52.30 against nominal 50.00 shows 2.3.
          if (DetailInfo.NominalLab != null && DetailInfo.NominalLab.Length == 3)
          {
            LabelNom_L.Content = Math.Round(DetailInfo.NominalLab[0], 2).ToString();
            LabelNom_a.Content = Math.Round(DetailInfo.NominalLab[1], 2).ToString();
            LabelNom_b.Content = Math.Round(DetailInfo.NominalLab[2], 2).ToString();
            if (DetailInfo.ActualLab != null && DetailInfo.ActualLab.Length == 3)
            {
              LabelAct_L.Content = Math.Round(DetailInfo.ActualLab[0], 2).ToString();
              LabelAct_a.Content = Math.Round(DetailInfo.ActualLab[1], 2).ToString();
              LabelAct_b.Content = Math.Round(DetailInfo.ActualLab[2], 2).ToString();
              LabelDiff_L.Content = Math.Round(DetailInfo.ActualLab[0] - DetailInfo.NominalLab[0], 2).ToString();
              LabelDiff_a.Content = Math.Round(DetailInfo.ActualLab[1] - DetailInfo.NominalLab[1], 2).ToString();
              LabelDiff_b.Content = Math.Round(DetailInfo.ActualLab[2] - DetailInfo.NominalLab[2], 2).ToString();
            }
            else
            {
              LabelAct_L.Content = string.Empty;
              LabelAct_a.Content = string.Empty;
              LabelAct_b.Content = string.Empty;
              LabelDiff_L.Content = string.Empty;
              LabelDiff_a.Content = string.Empty;
              LabelDiff_b.Content = string.Empty;
            }
          }
          else
          {
            LabelNom_L.Content = string.Empty;
            LabelNom_a.Content = string.Empty;
            LabelNom_b.Content = string.Empty;
            LabelDiff_L.Content = string.Empty;
            LabelDiff_a.Content = string.Empty;
            LabelDiff_b.Content = string.Empty;
            LabelAct_L.Content = string.Empty;
            LabelAct_a.Content = string.Empty;
            LabelAct_b.Content = string.Empty;
          }

          if (double.IsNaN(DetailInfo.DeltaD))
            LabelDeltaD.Content = string.Empty;
          else
            LabelDeltaD.Content = Math.Round(DetailInfo.DeltaD, 2).ToString();
          if (double.IsNaN(DetailInfo.DTolerance))
            LabelToleranceD.Content = string.Empty;
          else
            LabelToleranceD.Content = DetailInfo.DTolerance.ToString();             
          if(double.IsNaN(DetailInfo.NominalD))
            LabelNom_D.Content = string.Empty;
          else
            LabelNom_D.Content = Math.Round(DetailInfo.NominalD, 2).ToString();
          if (double.IsNaN(DetailInfo.ActualD))
            LabelAct_D.Content = string.Empty;
          else
            LabelAct_D.Content = Math.Round(DetailInfo.ActualD, 2).ToString();
          // The density difference label reuses DeltaD, so it always matches LabelDeltaD.
          if (double.IsNaN(DetailInfo.DeltaD))
            LabelDiff_D.Content = string.Empty;
          else
            LabelDiff_D.Content = Math.Round(DetailInfo.DeltaD, 2).ToString();

          if (double.IsNaN(DetailInfo.Dotgain))
            LabelDotgain.Content = string.Empty;
          else
            LabelDotgain.Content = Math.Round(DetailInfo.Dotgain, 2).ToString();
          if (double.IsNaN(DetailInfo.ActualOp))
            LabelOpacity.Content = string.Empty;
          else
            LabelOpacity.Content = Math.Round(DetailInfo.ActualOp, 2).ToString();

          // The swatches convert Lab to RGB through ColorConvert and cast each channel to byte;
          // without Lab values they get a default SolidColorBrush.
          if (DetailInfo.NominalLab != null)
          {
            RGB nomLab = ColorConvert.LabtoRGB(DetailInfo.NominalLab[0], DetailInfo.NominalLab[1], DetailInfo.NominalLab[2]);
            RectangleNomLab.Fill = new SolidColorBrush(Color.FromRgb((byte)nomLab.Red, (byte)nomLab.Green, (byte)nomLab.Blue));
          }
          else
          {
            RectangleNomLab.Fill = new SolidColorBrush();
          }

          if (DetailInfo.ActualLab != null)
          {
            RGB actLab = ColorConvert.LabtoRGB(DetailInfo.ActualLab[0], DetailInfo.ActualLab[1], DetailInfo.ActualLab[2]);
            RectangleActLab.Fill = new SolidColorBrush(Color.FromRgb((byte)actLab.Red, (byte)actLab.Green, (byte)actLab.Blue));
          }
          else
          {
            RectangleActLab.Fill = new SolidColorBrush();
          }         

          // Both Create methods must run before ShowImages, since ShowImages reads only the fields
          // they set.
          CreateReferenceImage();
          CreateDefectImages();
          ShowImages();
        }
        else
        {
          // With no DetailInfo the method caption keeps just the resource text, without a method
          // name, and both images revert to the default picture.
          LabelGroupPosition.Content = string.Empty;

          LabelDeltaE.Content = string.Empty;
          LabelDeltaEMethod.Content = this.FindResource("WebMLabelDeltaEM");
          LabelToleranz.Content = string.Empty;

          LabelAct_L.Content = string.Empty;
          LabelAct_a.Content = string.Empty;
          LabelAct_b.Content = string.Empty;
          LabelNom_L.Content = string.Empty;
          LabelNom_a.Content = string.Empty;
          LabelNom_b.Content = string.Empty;
          LabelDiff_L.Content = string.Empty;
          LabelDiff_a.Content = string.Empty;
          LabelDiff_b.Content = string.Empty;

          LabelToleranceD.Content = string.Empty;
          LabelNom_D.Content = string.Empty;
          LabelAct_D.Content = string.Empty;
          LabelDiff_D.Content = string.Empty;

          LabelDotgain.Content = string.Empty;
          LabelOpacity.Content = string.Empty;

          ImageReference.Source = _defaultBackground;
          ImageSpot.Source = _defaultBackground;
        }
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Holds one spectral color measurement for IncoCheckDataView; NaN in a double value means it was
  /// not measured.
  /// </summary>
  public class SpectralColorDetailInfo : IComparable
  {
    public SpectralColorDetailInfo()
    {
    }

    public BitmapSource DefectImage { get; set; }
    public BitmapSource RefImage { get; set; }

    public double DeltaE { get; set; }
    public string Method { get; set; }
    public double Tolerance { get; set; }
    public double[] NominalLab { get; set; }
    public double[] ActualLab { get; set; }

    public double DTolerance { get; set; }
    public double NominalD { get; set; }
    public double ActualD { get; set; }
    public double DeltaD { get; set; }

    public double NominalTv { get; set; }
    public double Dotgain { get; set; }
    public double ActualOp { get; set; }

    public string GroupPosition { get; set; }
    public string Time { get; set; }
    public bool PlausiCheck { get; set; }

    /// <summary>
    /// Compares DeltaE values with double.CompareTo, which puts NaN before every number: DeltaE 1.5
    /// against 3.0 gives a negative result. An object of another type, or null, compares as equal
    /// (0).
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj is SpectralColorDetailInfo)
      {
        SpectralColorDetailInfo comp = (SpectralColorDetailInfo)obj;
        double my = this.DeltaE;
        return my.CompareTo(comp.DeltaE);
      }

      return 0;
    }
  }
}
