/*
 * Code-behind for a WPF window showing one color measurement. The caller sets DetailInfo and then
 * calls UpdateView, which writes time, group position, method, delta E, tolerance and the nominal,
 * actual and difference L*a*b* values into labels and paints two swatch rectangles through
 * ColorConvert.LabtoRGB. Assigning DetailInfo alone changes nothing on screen. NaN numbers and Lab
 * arrays that are missing or lack exactly three elements leave the affected labels empty instead
 * of showing earlier numbers.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SyraTro.HMI.DefectDetailView
{
    /// <summary>
    /// Interaktionslogik für ICMDataView.xaml
    /// </summary>
    public partial class ICMDataView : Window
    {
        /// <summary>
        /// InitializeComponent creates the named labels and rectangles from the XAML that
        /// UpdateView writes into.
        /// </summary>
        public ICMDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Measurement to display, possibly null; UpdateView reads it on each call, so reassign it
        /// and call UpdateView again to refresh.
        /// </summary>
        public ICMDetailInfo DetailInfo
        {
            get;
            set;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Any exception thrown while filling the view, for example from a missing resource key or
        /// indexing a short array, is swallowed by the empty catch: elements set before the throw
        /// keep their new content and the rest keep their old content.
        /// </summary>
        public void UpdateView()
        {
            try
            {
                if (null != DetailInfo)
                {
                    LabelTime.Content = DetailInfo.Time;

                    LabelGroupPosition.Content = DetailInfo.GroupPosition;

                    // The prefix text is looked up from the window's resources by key and joined
                    // with " : " and the method name; a missing key throws into the catch.
                    LabelDeltaEMethod.Content = (string)FindResource("TableIndex_Result_Methode") + " : " + DetailInfo.Method;

                    // NaN stands for no value and is shown blank; otherwise the value is rounded
                    // to three decimals, e.g. 1.23456 shows as 1.235 in the current culture's
                    // format.
                    if (double.IsNaN(DetailInfo.DeltaE))
                        LabelDeltaE.Content = string.Empty;
                    else
                        LabelDeltaE.Content = Math.Round(DetailInfo.DeltaE, 3).ToString();

                    if (double.IsNaN(DetailInfo.Tolerance))
                        LabelToleranz.Content = string.Empty;
                    else
                        LabelToleranz.Content = Math.Round(DetailInfo.Tolerance, 3).ToString();

                    // The Lab labels need NominalLab with exactly three elements (L, a, b); the
                    // difference and actual rows also need ActualLab with three. Otherwise the
                    // rows that cannot be filled are blanked.
                    if (null != DetailInfo.NominalLab)
                    {
                        if (DetailInfo.NominalLab.Length == 3)
                        {
                            LabelNom_L.Content = Math.Round(DetailInfo.NominalLab[0], 2).ToString();
                            LabelNom_a.Content = Math.Round(DetailInfo.NominalLab[1], 2).ToString();
                            LabelNom_b.Content = Math.Round(DetailInfo.NominalLab[2], 2).ToString();

                            if (null != DetailInfo.ActualLab)
                            {
                                if (DetailInfo.ActualLab.Length == 3)
                                {
                                    // Difference is actual minus nominal per component, rounded to
                                    // two decimals: an actual L of 52.4 against a nominal L of
                                    // 50.0 shows 2.4.
                                    LabelDiff_L.Content = Math.Round(DetailInfo.ActualLab[0] - DetailInfo.NominalLab[0], 2).ToString();
                                    LabelDiff_a.Content = Math.Round(DetailInfo.ActualLab[1] - DetailInfo.NominalLab[1], 2).ToString();
                                    LabelDiff_b.Content = Math.Round(DetailInfo.ActualLab[2] - DetailInfo.NominalLab[2], 2).ToString();

                                    LabelAct_L.Content = Math.Round(DetailInfo.ActualLab[0], 2).ToString();
                                    LabelAct_a.Content = Math.Round(DetailInfo.ActualLab[1], 2).ToString();
                                    LabelAct_b.Content = Math.Round(DetailInfo.ActualLab[2], 2).ToString();
                                }
                                else
                                {
                                    LabelDiff_L.Content = string.Empty;
                                    LabelDiff_a.Content = string.Empty;
                                    LabelDiff_b.Content = string.Empty;

                                    LabelAct_L.Content = string.Empty;
                                    LabelAct_a.Content = string.Empty;
                                    LabelAct_b.Content = string.Empty;
                                }
                            }
                            else
                            {
                                LabelDiff_L.Content = string.Empty;
                                LabelDiff_a.Content = string.Empty;
                                LabelDiff_b.Content = string.Empty;

                                LabelAct_L.Content = string.Empty;
                                LabelAct_a.Content = string.Empty;
                                LabelAct_b.Content = string.Empty;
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

                    // The swatches check only for null, not length, so a shorter array throws on
                    // indexing and, through the catch, skips the remaining updates.
                    if (null != DetailInfo.NominalLab)
                    {
                        RGB rgb = ColorConvert.LabtoRGB(DetailInfo.NominalLab[0], DetailInfo.NominalLab[1], DetailInfo.NominalLab[2]);
                        // RGB already holds its channels in 0..255, so the byte casts keep each
                        // value unchanged.
                        RectangleNomLab.Fill = new SolidColorBrush(Color.FromRgb((byte)rgb.Red, (byte)rgb.Green, (byte)rgb.Blue));
                    }
                    else
                    {
                        // A default SolidColorBrush has an all-zero, transparent color, so no
                        // swatch is visible.
                        RectangleNomLab.Fill = new SolidColorBrush();
                    }

                    if (null != DetailInfo.ActualLab)
                    {
                        RGB rgb = ColorConvert.LabtoRGB(DetailInfo.ActualLab[0], DetailInfo.ActualLab[1], DetailInfo.ActualLab[2]);
                        RectangleActLab.Fill = new SolidColorBrush(Color.FromRgb((byte)rgb.Red, (byte)rgb.Green, (byte)rgb.Blue));
                    }
                    else
                    {
                        RectangleActLab.Fill = new SolidColorBrush();
                    }
                }
                else
                {
                    // Without DetailInfo the value and Lab labels are blanked; LabelTime, the
                    // method label and both swatches keep what an earlier call set.
                    LabelGroupPosition.Content = string.Empty;
                    LabelDeltaE.Content = string.Empty;
                    LabelToleranz.Content = string.Empty;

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
            }
            catch
            {
            }
        }
    }
}
