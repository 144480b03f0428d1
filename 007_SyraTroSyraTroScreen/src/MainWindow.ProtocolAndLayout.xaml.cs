/*
 * Finishes reel work for the main window and feeds its title bar. It closes out the background
 * load-and-print of a reel, saves or cancels the current reel through the application's data
 * server, and copies pre-rewind dialog settings into the placement configuration. It also pushes a
 * status array from the rewinder into the title bar. All of this shared state is reached through
 * the application object: DataServer, PlaceControl and Configuration. The save, cancel and dialog
 * methods return a bool for success; failures are logged, and exceptions are also shown to the
 * operator. The layout is built in code as a root grid with a button column and a content grid
 * holding the title bar, navigation bar and a canvas with the main presenter.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using SyraTro.HMI.Utilities;
using SyraTro.Reel;
using SyraTro.Logging;
using SyraTro.Misc;

namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region events

        /// <summary>
        /// ladeSpule
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerThread_LoadAndPrintReelDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs when the load-and-print worker completes; whatever the outcome, the finally
            // block hides the wait label, reinitializes the job manager and re-enables the main
            // content.
            try
            {
                // Reads the worker's outcome; false means the load failed and the operator gets an
                // error box. If the worker threw, reading e.Result throws and the catch logs it.
                bool b_result = (bool)e.Result;

                if (!b_result)
                {
                    TouchMessageBox.Show(FindResource("MessageErrorLoadData").ToString(), FindResource("InformationWindowName").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The cursor is reset only on the non-exception path; the catch path leaves it
                // unchanged.
                Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                // The log entry names the order id and unique reel id of the first selected reel.
                Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Error, this, string.Format("Error loading reela {0}-{1}", ((App)Application.Current).Configuration.SelectedReels[0].OrderId, ((App)Application.Current).Configuration.SelectedReels[0].UniqueReelId), ex.ToString());
            }
            finally
            {
                _wndJobmanager.LabelWaitLoad.Visibility = System.Windows.Visibility.Hidden;
                _wndJobmanager.Init();
                ContentPresenterMain.IsEnabled = true;
            }
        }

        #endregion

        /// <summary>
        /// Saves and closes the current reel on the data server with the given status; DBSuccess
        /// and DBNothingFound both count as success and return true, while any other mode is only
        /// logged and returns false without a message box.
        /// </summary>
        private bool SaveReelProtocol(ReelData.Status status)
        {
            ReelData.ReturnMode mode;

            try
            {
                mode = ((App)Application.Current).DataServer.SaveAndClose(status);
                if ((mode == ReelData.ReturnMode.DBSuccess) || (mode == ReelData.ReturnMode.DBNothingFound))
                {
                    Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Info, this, "Saved  of reel was successful.", string.Format("Data: {0}", ((App)Application.Current).DataServer.OrderNumber));
                }
                else
                {
                    Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Error, this, string.Format("Saving of reel {0} failed", ((App)Application.Current).DataServer.OrderNumber), "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception is both logged and shown to the operator with the full exception
                // text before returning false.
                Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Error, this, string.Format("Saving of reel {0} failed", ((App)Application.Current).DataServer.OrderNumber), ex.ToString());
                TouchMessageBox.Show(FindResource("MessageReelCouldNotBeStopped_2").ToString() + Environment.NewLine + Environment.NewLine + ex.ToString(), FindResource("InformationWindowName").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancels the current reel on the data server and returns true only when Cancel reports
        /// true; a false result is only logged, while an exception is logged and shown in a warning
        /// box.
        /// </summary>
        private bool CancelReelProtocol()
        {
            try
            {
                if (((App)Application.Current).DataServer.Cancel())
                {
                    Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Info, this, "Reel was successfully canceled.", string.Format("Data: {0}", ((App)Application.Current).DataServer.OrderNumber));
                }
                else
                {
                    Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Error, this, string.Format("Reel {0} was not found in database to be canceled", ((App)Application.Current).DataServer.OrderNumber), "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Save(Log.LogType.ErrorSystem, Log.LogLevel.Error, this, string.Format("Reel {0} was not found in database to be canceled", ((App)Application.Current).DataServer.OrderNumber), ex.ToString());
                TouchMessageBox.Show(FindResource("MessageReelCouldNotBeStopped_2").ToString() + Environment.NewLine + "Error:" + ex.ToString(), FindResource("InformationWindowName").ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private bool ShowPreRewindWindow()
        {
            // Without a data server no dialog opens and the result is false.
            if (((App)Application.Current).DataServer != null)
            {
                PreRewindWindow preRewindParameters = new PreRewindWindow(UnitDividers.GetFormatBaseUnit());
                preRewindParameters.ShowDialog();

                // The configuration is written only when PlaceControl and its Configuration exist,
                // but the dialog result is returned either way.
                if ((((App)Application.Current).PlaceControl != null) &&
                    (((App)Application.Current).PlaceControl.Configuration != null))
                {
                    // On confirmation the entered offset is converted by multiplying with the
                    // base-unit divider, e.g. an offset of 5 with a divider of 10 stores 50; on
                    // cancel, offset, blockmark count and turn direction are reset to zero and
                    // false so earlier values do not carry over.
                    if (preRewindParameters.DialogResult == true)
                    {
                        ((App)Application.Current).PlaceControl.Configuration.ReelOffset = preRewindParameters.Offset * UnitDividers.GetFormatBaseUnitDivider();
                        ((App)Application.Current).PlaceControl.Configuration.BlockmarkCount = preRewindParameters.BlockmarkCount;
                        ((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection = preRewindParameters.DirectionTurn;
                    }
                    else
                    {
                        ((App)Application.Current).PlaceControl.Configuration.ReelOffset = 0;
                        ((App)Application.Current).PlaceControl.Configuration.BlockmarkCount = 0;
                        ((App)Application.Current).PlaceControl.Configuration.TurnRewindDirection = false;
                    }
                }

                // After ShowDialog returns, DialogResult holds true or false, so the cast yields
                // the operator's choice.
                return (bool)preRewindParameters.DialogResult;
            }

            return false;
        }

        /// <summary>
        /// 
        /// First parameter: velocity as string (ex: "123")
        /// Second parameter: velocity unit as string (ex: "m / min")
        /// Third parameter: is reel rewinding as bool
        /// Fourth parameter: is reel slowing down as bool
        /// Fifth parameter: is the final stop already....  as bool
        /// 
        /// </summary>
        /// <param name="parameters"></param>
        public void SetTitleBarInfos(object[] parameters)
        {
            try
            {
                // Only an array of exactly eight elements is applied; any other length leaves the
                // title bar unchanged.
                if (parameters.Length == 8)
                {
                    // Each element is applied only when its runtime type matches exactly; a null
                    // element makes GetType throw, which the catch below handles.
                    if (parameters[0].GetType() == typeof(string))
                    {
                        _wndTitleBar.Velocity = (string)parameters[0];
                    }

                    if (parameters[1].GetType() == typeof(string))
                    {
                        _wndTitleBar.VelocityUnit = (string)parameters[1];
                    }

                    if (parameters[2].GetType() == typeof(bool))
                    {
                        _wndTitleBar.IsRewinderStarted = (bool)parameters[2];
                    }

                    if (parameters[3].GetType() == typeof(bool))
                    {
                        _wndTitleBar.IsRewinderSlowdown = (bool)parameters[3];
                    }

                    // The final-stop code is set only when elements 4, 5 and 6 are all bool; the
                    // first true one wins in that order, giving 1, 2 or 4, else 0. Example: false,
                    // true, true yields 2.
                    if (parameters[4].GetType() == typeof(bool))
                    {
                        if (parameters[5].GetType() == typeof(bool))
                        {
                            if (parameters[6].GetType() == typeof(bool))
                            {
                                if ((bool)parameters[4])
                                {
                                    // parameter.Final = true
                                    _wndTitleBar.IsRewinderFinalstop = 1;
                                }
                                else if ((bool)parameters[5])
                                {
                                    _wndTitleBar.IsRewinderFinalstop = 2;
                                }
                                else if ((bool)parameters[6])
                                {
                                    _wndTitleBar.IsRewinderFinalstop = 4;
                                }
                                else
                                {
                                    _wndTitleBar.IsRewinderFinalstop = 0;
                                }
                            }
                        }
                    }
                    // The sensor-error flag is applied independently of the final-stop elements.
                    if (parameters[7].GetType() == typeof(bool))
                    {
                        _wndTitleBar.IsSensorError = (bool)parameters[7];
                    }
                }
            }
            catch
            {
                // On any exception only velocity and unit are cleared; title-bar values set before
                // the failing element keep their new values.
                _wndTitleBar.Velocity = "";
                _wndTitleBar.VelocityUnit = "";
            }
        }

        /// <summary>
        /// Builds the window layout
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;

            mainWindow = this;
            mainWindow.Loaded += MainWindow_Loaded;
            mainWindow.Closing += MainWindow_Closing;

            RootGrid = new Grid();

            TabButtonColumn = new ColumnDefinition { Width = GridLength.Auto };
            RootGrid.ColumnDefinitions.Add(TabButtonColumn);
            RootGrid.ColumnDefinitions.Add(new ColumnDefinition());

            ContentPresenterVerticalButtonBarEdit = new ContentPresenter();
            RootGrid.Children.Add(ContentPresenterVerticalButtonBarEdit);

            ContentPresenterVerticalButtonBarGlobal = new ContentPresenter();
            RootGrid.Children.Add(ContentPresenterVerticalButtonBarGlobal);

            Grid contentGrid = new Grid();
            Grid.SetColumn(contentGrid, 1);

            TitleBarRow = new RowDefinition { Height = GridLength.Auto };
            NavigationBarRow = new RowDefinition { Height = GridLength.Auto };
            contentGrid.RowDefinitions.Add(TitleBarRow);
            contentGrid.RowDefinitions.Add(NavigationBarRow);
            contentGrid.RowDefinitions.Add(new RowDefinition());

            ContentPresenterTitleBar = new ContentPresenter();
            Grid.SetRow(ContentPresenterTitleBar, 0);
            contentGrid.Children.Add(ContentPresenterTitleBar);

            ContentPresenterNavigationBar = new ContentPresenter();
            Grid.SetRow(ContentPresenterNavigationBar, 1);
            contentGrid.Children.Add(ContentPresenterNavigationBar);

            CanvasMain = new Canvas();
            Grid.SetRow(CanvasMain, 2);
            contentGrid.Children.Add(CanvasMain);

            RectangleMainBorderShadow = new Rectangle();
            CanvasMain.Children.Add(RectangleMainBorderShadow);

            ContentPresenterMain = new ContentPresenter();
            CanvasMain.Children.Add(ContentPresenterMain);

            RootGrid.Children.Add(contentGrid);

            Content = RootGrid;
        }
    }
}
