/*
 * Shows a web length and speed reading in a window. The caller assigns DetailInfo and then calls
 * UpdateView, which converts length and speed into display units through UnitDividers and writes
 * them with the time into labels, or clears them when DetailInfo is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyraTro.Misc;
using SyraTro.Logging;

namespace SyraTro.HMI.DefectDetailView
{
  /// <summary>
  /// Interaktionslogik für RLMDataView.xaml
  /// </summary>
  public partial class RLMDataView : Window
  {
    public RLMDataView()
    {
      InitializeComponent();
    }

    public RLMDetailInfo DetailInfo { get; set; }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    public void UpdateView()
    {
      double convVal;
      string convUnit;

      try
      {
        if (DetailInfo != null)
        {
          // Length gets both value and unit from UnitDividers on the defect-length scale and shows
          // two decimals.
          UnitDividers.CalcValueAndUnit(DetailInfo.CurrLength, UnitDividers.ValUnitsType.DefectLength, out convVal, out convUnit);
          LabelCurrLength.Content = string.Format("{0} {1}", Math.Round(convVal, 2).ToString(), convUnit);

          // Speed is divided by the base unit divider and shown to one decimal; a divider of 1000
          // turns 2500 into 2.5, followed by the base unit.
          convVal = DetailInfo.Webspeed * 1.0 / UnitDividers.GetFormatBaseUnitDivider();
          convUnit = UnitDividers.GetFormatBaseUnit();
          LabelWebspeed.Content = string.Format("{0} {1}", Math.Round(convVal, 1).ToString(), convUnit);

          LabelTime.Content = DetailInfo.Time;
        }
        else
        {
          LabelCurrLength.Content = string.Empty;
          LabelWebspeed.Content = string.Empty;
          LabelTime.Content = string.Empty;
        }
      }
      catch
      {
      }
    }
  }

  public class RLMDetailInfo : IComparable
  {
    public RLMDetailInfo()
    {
    }

    public double CurrLength { get; set; }
    public double Webspeed { get; set; }
    public string Time { get; set; }
    public double RefLength { get; set; }

    /// <summary>
    /// Orders by CurrLength through double.CompareTo; an object of another type, or null, compares
    /// as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
      if (obj is RLMDetailInfo)
      {
        RLMDetailInfo comp = (RLMDetailInfo)obj;
        double my = this.CurrLength;
        return my.CompareTo(comp.CurrLength);
      }

      return 0;
    }
  }
}
