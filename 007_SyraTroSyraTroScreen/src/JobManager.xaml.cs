/*
 * Lets the operator pick reels from a filtered list and hands them to the active subapp through
 * navigation commands. The reel list control raises click, select and reload events. The handlers
 * store the chosen reels in the shared application configuration, update the navigation path text
 * and enable the buttons. The buttons and the select event then execute commands, most of which
 * pass no parameter. Init runs on load and on reload: it sets up the machine selector, the visible
 * columns and multiselect mode, refills the grid, and reopens the barcode reader if none exists.
 * The barcode reader lives on the application object, is created in the constructor and is closed
 * when the window closes, and a scanned code selects the matching reel only while the window is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using SyraTro.Commands;
using SyraTro.Data;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.Utilities.EventArguments;
using SyraTro.SyraTroScreen.EventArguments;
using SyraTro.Data.Query;
using SyraTro.Logging;
using SyraTro.Misc;

using NavigationCommands = SyraTro.Commands.NavigationCommands;

namespace SyraTro.SyraTroScreen
{
  /// <summary>
  /// Tabelle zur Rollenauswahl
  /// </summary>
  public partial class JobManager : Window
  {
    /// <summary>
    /// Height of the machine selector row as laid out in XAML. Init uses it to restore the row
    /// after collapsing it to zero.
    /// </summary>
    double _rowMachineSelectHeight;
    /// <summary>
    /// Width of the open button column from XAML. ActualizeButtonsAndStatus gives this width to
    /// either the open column or the report column and sets the other to zero.
    /// </summary>
    double _columnButtonsWidth;

    /// <summary>
    /// True between the Loaded and Unloaded events. The barcode handler searches for a matching
    /// reel only while this is set.
    /// </summary>
    bool _isLoaded;

    public JobManager()
    {
      InitializeComponent();

      // Read right after InitializeComponent, while both still hold their XAML sizes. Init and
      // ActualizeButtonsAndStatus later overwrite them with zero, so reading them after that would
      // lose the layout value.
      _rowMachineSelectHeight = RowMachineSelect.Height.Value;
      _columnButtonsWidth = ColumnButtonOpen.Width.Value;

      // Restores the filter category and text that Window_Closing stored in the configuration, so
      // the list reopens with the last filter.
      ReelSelectViewCtrl.FilterCategorie = ((App)Application.Current).Configuration.ReelFilterCategorie;
      ReelSelectViewCtrl.FilterText = ((App)Application.Current).Configuration.ReelFilterText;

      _isLoaded = false;

      // Barcode-Leser initialisieren
      if (((App)Application.Current).Configuration.EnableBarcodeReader == true)
      {
        // Any reader already on the application is closed and dropped first, so only one instance
        // holds the port. The new one subscribes this window's handler. If Open returns false or
        // anything throws, a warning is shown and logged, and the reader is set to null, so Init
        // tries again when the window loads.
        try
        {
          if (((App)Application.Current).BarcodeReader != null)
          {
            ((App)Application.Current).BarcodeReader.Close();
            ((App)Application.Current).BarcodeReader = null;
          }
          ((App)Application.Current).BarcodeReader = new BarcodeReader(((App)Application.Current).Configuration.BarcodePortName,
                                                            ((App)Application.Current).Configuration.BarcodeBaudRate,
                                                            ((App)Application.Current).Configuration.BarcodeParity,
                                                            ((App)Application.Current).Configuration.BarcodeDataBits,
                                                            ((App)Application.Current).Configuration.BarcodeStopBits,
                                                            ((App)Application.Current).Configuration.BarcodeHandshake);
          ((App)Application.Current).BarcodeReader.BarcodeReceivedEvent += new EventHandler<BarcodeReceivedEventArgs>(BarcodeReader_BarcodeReceivedEvent);

          if (((App)Application.Current).BarcodeReader.Open() == false)
          {
            TouchMessageBox.Show(String.Format("Barcodeleser '{0}' kann nicht geöffnet werden", ((App)Application.Current).Configuration.BarcodePortName), "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
            Log.Save(Log.LogType.SyraTro_Screen, Log.LogLevel.Monitoring, this, String.Format("Barcodeleser '{0}' kann nicht geöffnet werden", ((App)Application.Current).Configuration.BarcodePortName), "");
            ((App)Application.Current).BarcodeReader = null;
          }
        }
        catch (Exception ex)
        {
          TouchMessageBox.Show(String.Format("Barcodeleserfehler '{0}' {1}", ((App)Application.Current).Configuration.BarcodePortName, ex), "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
          Log.Save(Log.LogType.SyraTro_Screen, Log.LogLevel.Monitoring, this, String.Format("Barcodeleser '{0}' kann nicht geöffnet werden", ((App)Application.Current).Configuration.BarcodePortName), ex.ToString());
          ((App)Application.Current).BarcodeReader = null;
        }
      }
    }

    #region Properties

    /// <summary>
    /// Passes demo mode through to the reel list control. Setting it also refreshes the list at
    /// once through Actualize.
    /// </summary>
    public bool IsDemoMode
    {
      get { return ReelSelectViewCtrl.IsDemoMode; }
      set 
      {
        this.ReelSelectViewCtrl.IsDemoMode = value;
        this.ReelSelectViewCtrl.Actualize();
      }
    }

    #endregion
    #region EventHandlers

   
    /// <summary>
    /// UserControl geladen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RootGrid_Loaded(object sender, RoutedEventArgs e)
    {
      ((App)Application.Current).Configuration.IsNavigationPathVisible = false;
      // Together with the flag above, this hides the navigation path and clears it with an empty
      // string while this window is shown. RootGrid_Unloaded makes it visible again, and Init may
      // set new path text from a stored selection.
      NavigationCommands.NavigationPath.Execute("", null);

      // The flag is set only after Init has configured and filled the grid.
      Init();
      _isLoaded = true;
    }


    /// <summary>
    /// UserControl entladen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RootGrid_Unloaded(object sender, RoutedEventArgs e)
    {
      ((App)Application.Current).Configuration.IsNavigationPathVisible = true;

      // From here on, barcode events are not matched against reels and only lead to the not-found
      // message.
      _isLoaded = false;
    }


    /// <summary>
    /// Job öffnen
    /// Button 'Öffnen' geklickt
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonOpen_Click(object sender, RoutedEventArgs e)
    {
      // Accepts any nonempty selection here, while ActualizeButtonsAndStatus enables the button
      // only for exactly one reel. The command itself gets no parameter.
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
        {
          // Undefined and ProtocolViewer are treated like Edit (the protocol viewer opens the
          // edit roll map read-only). Other subapps are ignored by this button.
          if ((((App)Application.Current).Configuration.ActualSubapp == Subapp.Undefined) || (((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit) || (((App)Application.Current).Configuration.ActualSubapp == Subapp.ProtocolViewer))
          {
            NavigationCommands.ReelSelectedInEditMode.Execute(null, null);
          }
          else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
          {
            NavigationCommands.ReelSelectedInRewindMode.Execute(null, null);
          }
        }
      }
    }


    /// <summary>
    /// Job löschen
    /// Button 'Löschen' geklickt
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonHide_Click(object sender, RoutedEventArgs e)
    {
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        // Only a single selected reel can be deleted. That reel is passed as the command
        // parameter, unlike the other buttons, which pass null.
        if (((App)Application.Current).Configuration.SelectedReels.Count == 1)
        {
          NavigationCommands.SetReelDeleted.Execute(((App)Application.Current).Configuration.SelectedReels[0], null);
        }
      }
    }


    /// <summary>
    /// PDF-Report drucken
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonPDFReport_Click(object sender, RoutedEventArgs e)
    {
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
        {
          // Runs the PDF report command for one or more reels. The selection stays in the
          // configuration.
          NavigationCommands.ReelSelectedInPDFReportMode.Execute(null, null);
        }
      }
    }


    /// <summary>
    /// PDF-Label drucken
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonPDFLabel_Click(object sender, RoutedEventArgs e)
    {
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
        {
          // Same guard as the report button: it needs at least one reel and passes no parameter.
          NavigationCommands.ReelSelectedInPDFLabelMode.Execute(null, null);
        }
      }
    }


    /// <summary>
    /// Lane cut position
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonLaneCut_Click(object sender, RoutedEventArgs e)
    {
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
        {
          // The lane cut dialog gets the application's data server and only the first selected
          // reel, even when several are selected. After ShowDlg, the list is refreshed so it shows
          // the current data.
          LaneCutPatternDlg dlg = new LaneCutPatternDlg();
          dlg.DataServer = ((App)Application.Current).DataServer;
          dlg.ShowDlg(((App)Application.Current).Configuration.SelectedReels[0]);
          this.ReelSelectViewCtrl.Actualize();
        }
      }
    }

    /// <summary>
    /// Reelset as customerReelId
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ButtonSetReelId_Click(object sender, RoutedEventArgs e)
    {
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
        {
          // Needs at least one selected reel. The command gets no parameter, so the selection in
          // the configuration is what it has to work with.
          NavigationCommands.ReelSetCustomerId.Execute(null, null);
        }
      }
    }

    /// <summary>
    /// Eventhandler ReelClickedEvent
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Ereignisdaten</param>
    protected void ReelSelectViewCtrl_ReelClickedEvent(object sender, ReelListEventArgs e)
    {
      // A null or empty list from the control is stored as null in the configuration, never as an
      // empty list. A click only stores the selection and updates the display; it does not open a
      // subapp.
      List<AvailableReel> reels = e.Reels;
      if ((reels != null) && (reels.Count > 0))
        ((App)Application.Current).Configuration.SelectedReels = reels;
      else ((App)Application.Current).Configuration.SelectedReels = null;

      // With exactly one reel, the path text is built from the subapp name, the order label, the
      // order number, the order name and the customer reel id. With several reels, the
      // multiple-reel resource is used and only the first reel's order number and name are shown.
      // With no selection, the path text is left as it was.
      if ((((App)Application.Current).Configuration.SelectedReels != null) && (((App)Application.Current).Configuration.SelectedReels.Count == 1))
        NavigationCommands.NavigationPath.Execute(String.Format((string)FindResource("P06IP021_txt_DetectionSubapp"), ((App)Application.Current).Configuration.ActualSubappName, FindResource("P06IP021_txt_Order").ToString(), ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber, ((App)Application.Current).Configuration.SelectedReels[0].Ordername, ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId), null);
      else
      {
        if ((((App)Application.Current).Configuration.SelectedReels != null) && (((App)Application.Current).Configuration.SelectedReels.Count > 0))
          NavigationCommands.NavigationPath.Execute(String.Format((string)FindResource("P06IP021_txt_DetectionSubappMultiple"), ((App)Application.Current).Configuration.ActualSubappName, FindResource("P06IP021_txt_Order").ToString(), ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber, ((App)Application.Current).Configuration.SelectedReels[0].Ordername), null);
      }
      // Enables the buttons from the new selection count.
      ActualizeButtonsAndStatus();
    }

    /// <summary>
    /// Eventhandler ReelSelectedEvent
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Ereignisdaten</param>
    protected void ReelSelectViewCtrl_ReelSelectedEvent(object sender, ReelListEventArgs e)
    {
      // Stores the selection the same way as the click handler, with null for empty.
      List<AvailableReel> reels = e.Reels;
      if ((reels != null) && (reels.Count > 0))
        ((App)Application.Current).Configuration.SelectedReels = reels;
      else ((App)Application.Current).Configuration.SelectedReels = null;

      // A selection event (as opposed to a click) opens the subapp right away. Edit, Undefined,
      // ProtocolViewer and Rewind act only on exactly one reel. PDFReport accepts one or more reels. Any other subapp
      // does nothing here.
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        ((App)Application.Current).Configuration.IsNavigationPathVisible = false;

        // For example, with two reels selected and subapp Rewind, no command runs, although the
        // path flag above has already been set to hidden.
        if (((App)Application.Current).Configuration.SelectedReels.Count == 1)
        {
          if ((((App)Application.Current).Configuration.ActualSubapp == Subapp.Undefined) ||
              (((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit) ||
              (((App)Application.Current).Configuration.ActualSubapp == Subapp.ProtocolViewer))
          {
            NavigationCommands.ReelSelectedInEditMode.Execute(null, null);
          }
          else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
          {
            NavigationCommands.ReelSelectedInRewindMode.Execute(null, null);
          }
          else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Report)
          {
            NavigationCommands.ReelSelectedInPDFReportMode.Execute(null, null);
          }
        }
        else if (((App)Application.Current).Configuration.SelectedReels.Count > 1)
        {
          if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Report)
          {
            NavigationCommands.ReelSelectedInPDFReportMode.Execute(null, null);
          }
        }
      }
    }

    /// <summary>
    /// Eventhandler ReelReloadEvent
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Ereignisdaten</param>
    protected void ReelSelectViewCtrl_ReelReloadEvent(object sender, EventArgs e)
    {
      // A reload reruns the full Init. This rebuilds the machine list and may also create the
      // barcode reader, not only refill the grid.
      Init();
    }

    /// <summary>
    /// Eventhandler OrderInfoClickedEvent
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Ereignisdaten</param>
    protected void ReelSelectViewCtrl_OrderInfoClickedEvent(object sender, ReelListEventArgs e)
    {
    }
   
    /// <summary>
    /// Saves the filter so the next JobManager constructor restores it. It also closes and releases
    /// the shared barcode reader, so the port is free for the reader the next window creates.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Zustände der Maske merken
      ((App)Application.Current).Configuration.ReelFilterCategorie = this.ReelSelectViewCtrl.FilterCategorie;
      ((App)Application.Current).Configuration.ReelFilterText = this.ReelSelectViewCtrl.FilterText;

      if (((App)Application.Current).BarcodeReader != null)
      {
        ((App)Application.Current).BarcodeReader.Close();
        ((App)Application.Current).BarcodeReader = null;
      }
    }

    /// <summary>
    /// Reconnects only when the chosen name differs from the current data server's name and is a
    /// key in the location list. ReconnectDataserver then receives that location's entry. Clearing
    /// the items in Init leaves no selected item, which is skipped here, and preselecting the
    /// current server's name does not reconnect.
    /// </summary>
    private void ComboBoxMachine_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (ComboBoxMachine.SelectedItem != null)
      {
        if (ComboBoxMachine.SelectedItem.ToString() != ((App)Application.Current).DataServer.Name)
        {
          if (((App)Application.Current).DataServer.Configuration != null)
          {
            if (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.ContainsKey(ComboBoxMachine.SelectedItem.ToString()))
            {
              NavigationCommands.ReconnectDataserver.Execute(((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList[ComboBoxMachine.SelectedItem.ToString()], null);
            }
          }
        }
      }

    }

    #endregion


    #region Methods

    /// <summary>
    /// Initialisierungen
    /// </summary>
    public void Init()
    {
      // The machine selector is shown for Rewind outside maximized window mode, for Report, or for
      // Undefined, and only when the data server has at least one location entry. Because && binds
      // tighter than ||, the window mode test applies only to Rewind. For example, Report in
      // maximized mode still shows the selector.
      if ((((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind && ((App)Application.Current).Configuration.WindowMode != WindowMode.Maximized ||
        ((App)Application.Current).Configuration.ActualSubapp == Subapp.Report || ((App)Application.Current).Configuration.ActualSubapp == Subapp.Undefined) &&
        (((App)Application.Current).DataServer != null) &&
        (((App)Application.Current).DataServer.Configuration != null) &&
        (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList != null) &&
        (((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Count > 0))
      {
         LabelMachineName.Visibility = Visibility.Visible;
         ComboBoxMachine.Visibility = Visibility.Visible;
         RowMachineSelect.Height = new GridLength(_rowMachineSelectHeight);
         // The items are not rebuilt while the drop-down is open, so a list the user is looking at
         // is not emptied.
         if ((((App)Application.Current).DataServer != null) && (!ComboBoxMachine.IsDropDownOpen))
         {
            ComboBoxMachine.Items.Clear();

            foreach (string machinename in ((App)Application.Current).DataServer.Configuration.DataServerLocationInfoList.Keys)
            {
               this.ComboBoxMachine.Items.Add(machinename);
            }

            // Preselects the connected server's name if it is among the locations.
            // SelectionChanged then sees equal names and does not reconnect.
            if (ComboBoxMachine.Items.Contains(((App)Application.Current).DataServer.Name))
               ComboBoxMachine.SelectedItem = ((App)Application.Current).DataServer.Name;
         }
      }
      else
      {
         LabelMachineName.Visibility = Visibility.Hidden;
         ComboBoxMachine.Visibility = Visibility.Hidden;
         // Zero height collapses the row, so the grid below takes its space.
         RowMachineSelect.Height = new GridLength(0);
      }
      // Column visibility per filter category. Report shows all eight listed columns, while every
      // other subapp shows only the order name.
      Dictionary<EFilterCategory, bool> dict = new Dictionary<EFilterCategory, bool>();
      if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Report)
      {
        dict.Add(EFilterCategory.Ordernumber, true);
        dict.Add(EFilterCategory.Ordername, true);
        dict.Add(EFilterCategory.CustomerReelId, true);
        dict.Add(EFilterCategory.CustomerReelId2, true);
        dict.Add(EFilterCategory.CustomerReelId1, true);
        dict.Add(EFilterCategory.CustomerReelIdNr, true);
        dict.Add(EFilterCategory.CustomerOrderNr, true);
        dict.Add(EFilterCategory.TyreNo, true);
      }
      else
      {
        dict.Add(EFilterCategory.Ordernumber, false);
        dict.Add(EFilterCategory.Ordername, true);
        dict.Add(EFilterCategory.CustomerReelId, false);
        dict.Add(EFilterCategory.CustomerReelId2, false);
        dict.Add(EFilterCategory.CustomerReelId1, false);
        dict.Add(EFilterCategory.CustomerReelIdNr, false);
        dict.Add(EFilterCategory.CustomerOrderNr, false);
        dict.Add(EFilterCategory.TyreNo, false);
      }

      ReelSelectViewCtrl.GridColumnsVisible = dict;

      // Multiselect is turned off for Undefined, Edit and Rewind. For any other subapp, such as
      // Report, the control keeps whatever value it already has.
      if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Undefined)
      {
        ReelSelectViewCtrl.IsMultiselect = false;
      }
      else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Edit)
      {
        ReelSelectViewCtrl.IsMultiselect = false;

      }
      else if (((App)Application.Current).Configuration.ActualSubapp == Subapp.Rewind)
      {
        ReelSelectViewCtrl.IsMultiselect = false;
      }
 
      // The grid is refilled first, then the buttons are set from the selection that is still
      // stored in the configuration from earlier.
      ActualizeDataGrid();
      ActualizeButtonsAndStatus();

      // Rebuilds the path text from the stored selection, as in
      // ReelSelectViewCtrl_ReelClickedEvent, so it reappears after RootGrid_Loaded cleared it.
      if (((App)Application.Current).Configuration.SelectedReels != null)
      {
        if (((App)Application.Current).Configuration.SelectedReels.Count == 1)
          NavigationCommands.NavigationPath.Execute(String.Format((string)FindResource("P06IP021_txt_DetectionSubapp"), ((App)Application.Current).Configuration.ActualSubappName, FindResource("P06IP021_txt_Order").ToString(), ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber, ((App)Application.Current).Configuration.SelectedReels[0].Ordername, ((App)Application.Current).Configuration.SelectedReels[0].CustomerReelId), null);
        else
        {
          if (((App)Application.Current).Configuration.SelectedReels.Count > 0)
            NavigationCommands.NavigationPath.Execute(String.Format((string)FindResource("P06IP021_txt_DetectionSubappMultiple"), ((App)Application.Current).Configuration.ActualSubappName, FindResource("P06IP021_txt_Order").ToString(), ((App)Application.Current).Configuration.SelectedReels[0].Ordernumber, ((App)Application.Current).Configuration.SelectedReels[0].Ordername), null);
        }
      }

      // Creates and opens a reader only if none exists, for example after an earlier window closed
      // it or an open failed in the constructor. Unlike the constructor, a failure here is only
      // logged, with no message box.
      try
      {
        if (((App)Application.Current).BarcodeReader == null)
        {
          if (((App)Application.Current).Configuration.EnableBarcodeReader == true)
          {
            ((App)Application.Current).BarcodeReader = new BarcodeReader(((App)Application.Current).Configuration.BarcodePortName,
                                                            ((App)Application.Current).Configuration.BarcodeBaudRate,
                                                            ((App)Application.Current).Configuration.BarcodeParity,
                                                            ((App)Application.Current).Configuration.BarcodeDataBits,
                                                            ((App)Application.Current).Configuration.BarcodeStopBits,
                                                            ((App)Application.Current).Configuration.BarcodeHandshake);
            ((App)Application.Current).BarcodeReader.BarcodeReceivedEvent += new EventHandler<BarcodeReceivedEventArgs>(BarcodeReader_BarcodeReceivedEvent);

            if (((App)Application.Current).BarcodeReader.Open() == false)
            {
              Log.Save(Log.LogType.SyraTro_Screen, Log.LogLevel.Monitoring, this, String.Format("Barcodeleser '{0}' kann nicht geöffnet werden", ((App)Application.Current).Configuration.BarcodePortName), "");
              ((App)Application.Current).BarcodeReader = null;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Save(Log.LogType.SyraTro_Screen, Log.LogLevel.Monitoring, this, String.Format("Barcodeleser '{0}' kann nicht geöffnet werden", ((App)Application.Current).Configuration.BarcodePortName), ex.ToString());
      }
    }



    /// <summary>
    /// Fetches the reel list for the control's current filter from the data server and hands it
    /// to the grid, with the interrupted reel and the unit it marks.
    /// </summary>
    void ActualizeDataGrid()
    {
      // Every setting, including the interrupted order and subreel ids and the format unit with
      // its divider, is assigned before ReelList, the property that hands over the rows.
      Configuration cfg = ((App)Application.Current).Configuration;
      ReelSelectViewCtrl.UseTouchpad = cfg.UseTouchpad;
      ReelSelectViewCtrl.IsRewindSubapp = cfg.ActualSubapp == Subapp.Rewind;
      ReelSelectViewCtrl.IsReelInterrupted = cfg.IsReelInterrupted;
      ReelSelectViewCtrl.InterruptedOrderId = cfg.InterruptedOrderId;
      ReelSelectViewCtrl.InterruptedSubreelId = cfg.InterruptedSubreelId;
      ReelSelectViewCtrl.FormatBaseUnit = UnitDividers.GetFormatBaseUnit();
      ReelSelectViewCtrl.FormatBaseUnitDivider = UnitDividers.GetFormatBaseUnitDivider();
      // Without a data server, or when the query returns null, the grid receives an empty list
      // rather than null. The query uses the control's current category, text and date range.
      List<AvailableReel> reels = null;
      if (((App)Application.Current).DataServer != null)
        reels = ((App)Application.Current).DataServer.GetOrderFilterSummary(ReelSelectViewCtrl.EFilterCategorie, ReelSelectViewCtrl.FilterText, ReelSelectViewCtrl.FilterStartDate, ReelSelectViewCtrl.FilterEndDate);
      ReelSelectViewCtrl.ReelList = reels ?? new List<AvailableReel>();
    }

    /// <summary>
    /// Shows the buttons the work area uses, enables them by the selection, and shows the data
    /// server's name and connection state.
    /// </summary>
    void ActualizeButtonsAndStatus()
    {
      Configuration cfg = ((App)Application.Current).Configuration;
      // A null selection counts as zero reels.
      int selected = cfg.SelectedReels == null ? 0 : cfg.SelectedReels.Count;
      bool connected = ((App)Application.Current).IsDataserverConnected;
      bool report = cfg.ActualSubapp == Subapp.Report;

      // In Report mode, the report column gets the width saved from XAML and the open column gets
      // zero. In every other subapp it is the other way round.
      ColumnButtonOpen.Width = new GridLength(report ? 0 : _columnButtonsWidth);
      ColumnButtonReport.Width = new GridLength(report ? _columnButtonsWidth : 0);
      // Every button needs a connected data server. Open and Hide need exactly one reel, and the
      // other four need at least one. For example, with three reels selected and a connection,
      // Open and Hide are disabled and the rest are enabled.
      ButtonOpen.IsEnabled = connected && selected == 1;
      ButtonPDFReport.IsEnabled = connected && selected > 0;
      ButtonPDFLabel.IsEnabled = connected && selected > 0;
      ButtonLaneCut.IsEnabled = connected && selected > 0;
      ButtonHide.IsEnabled = connected && selected == 1;
      ButtonSetReelId.IsEnabled = connected && selected > 0;

      // Without a data server the label is empty. The LED is green or red from the connection flag
      // alone.
      LabelConnect.Content = ((App)Application.Current).DataServer != null ? ((App)Application.Current).DataServer.Name : "";
      StatusLEDConnect.Status = connected ? LEDStatus.Green : LEDStatus.Red;
    }

    /// <summary>
    /// Barcode empfangen
    /// </summary>
    protected void BarcodeReader_BarcodeReceivedEvent(object sender, BarcodeReceivedEventArgs e)
    {
      // Everything from the first carriage return onward is cut off. The reader raises one event
      // per code, ended by '\r'.
      string tmpText = e.Barcode.Remove(e.Barcode.IndexOf('\r'));
      // The barcode lookup fills these out values with the order id and the unique reel id the
      // code maps to.
      string strOrderId = null;
      string strUniqueReelId = null;

      // A match is searched only while the window is loaded and the barcode option is on. In every
      // other case, and whenever no reel matches, control falls through to the not-found message.
      if (_isLoaded == true)
      {
        if (((App)Application.Current).Configuration.EnableBarcodeReader == true)
        {
          // Suche in der Datenbank nach dem Barcode
          if (((App)Application.Current).DataServer.GetOrderAndReelFromBarcodeId(tmpText, out strOrderId, out strUniqueReelId) == true)
          {
            // Both ids must be nonempty to count as a match.
            if (strOrderId != String.Empty)
            {
              if (strUniqueReelId != String.Empty)
              {
                // The list is fetched with the TyreNo category, empty text and default dates,
                // independent of the control's current filter. It is scanned for a reel whose
                // order id and unique reel id both equal the looked-up values, and the first such
                // reel is used.
                List<AvailableReel> availablereels = ((App)Application.Current).DataServer.GetOrderFilterSummary(EFilterCategory.TyreNo, "", default(DateTime), default(DateTime));
                foreach (AvailableReel ar in availablereels)
                {
                  if (ar.OrderId == strOrderId)
                  {
                    // An existing selection list is cleared and reused, so afterwards the
                    // configuration holds exactly this one reel.
                    if (ar.UniqueReelId == strUniqueReelId)
                    {
                      // Gefundene Rolle merken
                      if (((App)Application.Current).Configuration.SelectedReels == null)
                        ((App)Application.Current).Configuration.SelectedReels = new List<AvailableReel>();
                      else ((App)Application.Current).Configuration.SelectedReels.Clear();
                      ((App)Application.Current).Configuration.SelectedReels.Add(ar);

                      // SelectedReel initialisieren
                      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                           delegate
                           {
                             // BeginInvoke queues the command on the window's dispatcher at Normal
                             // priority. It runs after this handler has returned, and it reads the
                             // selection stored above.
                             NavigationCommands.BarcodeReceived.Execute(null, null);
                           }));

                      // Returning here skips the not-found message below.
                      return;
                    }
                  }

                }
              }
            }
          }
        }
      }

      // Reached whenever no reel was selected above. The warning is queued at ContextIdle
      // priority, and the #0# placeholder in the resource text is replaced by the barcode cut at
      // its carriage return.
      Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(
          delegate
          {
            TouchMessageBox.Show(FindResource("P06IP025_txt_ReelNotExist").ToString().Replace("#0#", tmpText), FindResource("P06IP025_txt_Title").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning, false, false, "");
          }));
    }

    #endregion

  }
}
