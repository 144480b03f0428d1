using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SyraTro.Data;
using SyraTro.HMI.Utilities;
using SyraTro.Logging;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// The customer report of the reel whose editing has just been completed (the selected
    /// reels): the operator picks one of the report contents (first preselected, as for the
    /// PDF report button) and OK generates it and opens it in the viewer. Cancel closes without a
    /// report.
    /// </summary>
    public partial class ReelReportWindow : Window
    {
        public ReelReportWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            List<AvailableReel> reels = app.Configuration.SelectedReels;
            if (reels != null && reels.Count > 0)
            {
                LabelReel.Content = string.Format("{0} {1} - {2}", FindResource("Reel"), reels[0].Ordernumber, reels[0].CustomerReelId);
            }
            ComboBoxContentId.Items.Clear();
            if (app.DataServer != null && app.DataServer.ReportConfiguration != null && app.DataServer.ReportConfiguration.IndivContentConfigIds != null)
            {
                foreach (string contentId in app.DataServer.ReportConfiguration.IndivContentConfigIds)
                {
                    ComboBoxContentId.Items.Add(contentId);
                }
            }
            ComboBoxContentId.SelectedIndex = ComboBoxContentId.Items.Count > 0 ? 0 : -1;
            ButtonOk.IsEnabled = ComboBoxContentId.SelectedIndex >= 0 && reels != null && reels.Count > 0;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            List<AvailableReel> reels = app.Configuration.SelectedReels;
            bool result = false;
            Cursor = Cursors.Wait;
            try
            {
                result = app.DataServer.GenerateReport(reels[0].OrderId, reels[0].Ordernumber, reels.Select(r => r.UniqueReelId).ToArray(),
                                                       ComboBoxContentId.SelectedItem.ToString(), false, true, false, null);
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.HMI, Log.LogLevel.ERROR, this, "ReelReportWindow", ex.ToString());
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
            if (!result)
            {
                TouchMessageBox.Show(FindResource("MessageErrorLoadData").ToString(), FindResource("ShowCustomerReport").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
