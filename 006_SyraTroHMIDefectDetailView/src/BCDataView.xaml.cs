/*
 * Shows one barcode reading in a window. The caller assigns DetailInfo and then calls UpdateView,
 * which writes the barcode type, HRI, quality and time into four labels, or clears all four when
 * DetailInfo is null.
 */
using System.Windows;
using System.Windows.Controls;
using SyraTro.Logging;

namespace SyraTro.HMI.DefectDetailView
{
  /// <summary>
  /// Interaktionslogik für BCDataView.xaml
  /// </summary>
  public partial class BCDataView : Window
  {
    public BCDataView()
    {
      InitializeComponent();
    }

    public BCDetailInfo DetailInfo { get; set; }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    public void UpdateView()
    {
      try
      {
        if (DetailInfo != null)
        {
          LabelBCType.Content = DetailInfo.BarcodeType;
          LabelHRI.Content = DetailInfo.HRI;
          // Quality joins the class and the numeric value at two decimals, so class B with 2.456
          // reads "B (2.46)".
          LabelQuality.Content = string.Format("{0} ({1:0.00})", DetailInfo.OverallClass, DetailInfo.Overall);
          LabelTime.Content = DetailInfo.Time;
        }
        else
        {
          LabelBCType.Content = string.Empty;
          LabelHRI.Content = string.Empty;
          LabelQuality.Content = string.Empty;
          LabelTime.Content = string.Empty;
        }
      }
      catch
      {
      }
    }
  }
}
