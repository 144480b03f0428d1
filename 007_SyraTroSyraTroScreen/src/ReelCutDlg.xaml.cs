/*
 * A modal dialog for viewing and editing a reel cut pattern, which it hands off to the embedded
 * CutPatternCtrl. The constructor sets the control's touchpad and rewind flags from the
 * application configuration. ShowDlg then loads the format size, reference image, lane data and
 * current cut pattern from the data query into the control, and opens the dialog modally. Once it
 * closes, the caller reads the chosen lanes and separate reel ids back through the public
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SyraTro.HMI.Utilities;
using SyraTro.Logging;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for ReelCutDlg.xaml
    /// </summary>
    public partial class ReelCutDlg
    {
        #region Fields

        private readonly bool _useTouchpad;
        /// <summary>
        /// Kept from the constructor and read only in ShowDlg to fill the control.
        /// </summary>
        private Data.Query.DataQuery _dataServer;

        #endregion

        #region Properties

        /// <summary>
        /// These write-only properties pass each value straight to the control, which stores the
        /// state itself.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource RefImage
        {
            set { CutPatternCtrl.SetReferenceImage(value); }
        }

        private double FormatWidth
        {
            set { CutPatternCtrl.RealWidth = value; }
        }

        private double FormatLength
        {
            set { CutPatternCtrl.RealHeight = value; }
        }

        /// <summary>
        /// Read after the dialog closes; the value comes live from the control, so it shows the
        /// control's state at the time of reading.
        /// </summary>
        public List<string[]> LanesToCut
        {
            get { return CutPatternCtrl.LanesToCut; }
        }

        public List<string> SeperateReelsIds
        {
            get { return CutPatternCtrl.SeperateReelsIds; }
        }

        #endregion

        #region Constructor

        public ReelCutDlg(Data.Query.DataQuery dataServer)
        {
            InitializeComponent();
            _useTouchpad = ((App) Application.Current).Configuration.UseTouchpad;
            CutPatternCtrl.UseTouchpad = _useTouchpad;
            // Set to true only at the rewind stand, i.e. in the Rewind work area (the only one that
            // opens this dialog).
            CutPatternCtrl.IsRewind = ((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind;
            _dataServer = dataServer;
        }

        #endregion

        #region Eventhandling

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            CutPatternCtrl.ZoomPlus();
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            CutPatternCtrl.ZoomMinus();
        }

        private void ButtonZoomAll_Click(object sender, RoutedEventArgs e)
        {
            CutPatternCtrl.ZoomNorm();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // A true result lets the code that called ShowDialog tell OK from Cancel.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {}
        #endregion

        public enum ReelCutDlgShowMode
        {
            Never,
            WithButton,
            AfterLoad,
        }

        #region Helper functions

        public void ShowDlg()
        {
            try
            {
                // The real width and length are set before the reference image and pattern, so
                // those are drawn against the format size.
                FormatWidth = _dataServer.GetFormatInfo().Width;
                FormatLength = _dataServer.GetFormatInfo().Length;

                var refImage = _dataServer.GetExemplaryReferenceBitmap(true);

                RefImage = refImage;

                CutPatternCtrl.LaneEnumeration = _dataServer.GetLaneDataEnumeration();
                CutPatternCtrl.LaneDict = _dataServer.GetLanes();

                CutPatternCtrl.CutPattern = _dataServer.GetCutPattern();

                // Blocks until OK or Cancel closes the window; an exception in any loading step
                // above means the dialog is never shown.
                ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure is logged with its full exception text, and the user gets two
                // localized strings looked up by resource key.
                Log.Save(Log.LogType.Current, Log.LogLevel.Error, this, "ReelCutDlg.ShowDlg: Could not display dialog", ex.ToString());
                TouchMessageBox.Show((string) FindResource("GENERAL_2003"),
                    (string) FindResource("GENERAL_2004"));
            }
        }
        #endregion
    }
}
