/*
 * Hosts six service pages in one WPF window, shows one page at a time and saves their edited
 * settings. The pages are created when the root grid loads and then initialised. The grid then
 * gets a routed command binding for each page plus one for Apply, so a command raised inside it
 * swaps that page's RootGrid into the content presenter. Whether a page can be shown depends on
 * the logged user's assigned rights. Apply saves each changed page and then writes the
 * configuration files tied to it. On unload the user may be asked to save pending changes, and
 * then every created page is closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using SyraTro.Commands;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.UserManager;

using SyraTro.Misc;
using SyraTro.Placement;

using NavigationCommands = SyraTro.Commands.NavigationCommands;


namespace SyraTro.SyraTroScreen
{
    /// <summary>
    /// Interaction logic for ServiceWindow.xaml
    /// </summary>
    public partial class ServiceWindow : System.Windows.Window 
    {
        /// <summary>
        /// These page fields stay null until RootGrid_Loaded creates them, so Init, the command
        /// handlers and the unload logic all depend on that handler having run first.
        /// </summary>
        private ServicePageInfo _wndServiceInfo;
        private ServicePageSettings _wndServiceSettings;
        private ServicePageUsers _wndServiceUsers;
        private ServicePageRewinder _wndServiceRewinder;
        private ServicePageLogging _wndServiceLogging;
        private ServicePageReport _wndServiceReport;


        /// <summary>
        /// Only the XAML is built here; the pages are created later, when the root grid has loaded.
        /// </summary>
        public ServiceWindow()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// The pages are created before Init and before the command bindings are added, so no bound
        /// handler can run while a page field is still null.
        /// </summary>
        void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            _wndServiceInfo = new ServicePageInfo();
            _wndServiceSettings = new ServicePageSettings();
            _wndServiceUsers = new ServicePageUsers();
            _wndServiceRewinder = new ServicePageRewinder();
            _wndServiceLogging = new ServicePageLogging();
            _wndServiceReport = new ServicePageReport();

			// Init runs only after all six pages exist, because it calls Init on each of them in
			// turn.
			Init();

            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageUsers, CmdHandleShowServicePageUsersExecuted, CmdHandleShowServicePageUsersCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageInfo, CmdHandleShowServicePageInfoExecuted, CmdHandleShowServicePageInfoCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageSettings, CmdHandleShowServicePageSettingsExecuted, CmdHandleShowServicePageSettingsCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageRewinder, CmdHandleShowServicePageRewinderExecuted, CmdHandleShowServicePageRewinderCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageLogging, CmdHandleShowServicePageLoggingExecuted, CmdHandleShowServicePageLoggingCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ShowServicePageReport, CmdHandleShowServicePageReportExecuted, CmdHandleShowServicePageReportCanExecute));
            this.RootGrid.CommandBindings.Add(new CommandBinding(NavigationCommands.ApplyServiceChanges, CmdHandleApplyServiceChangesExecuted, CmdHandleApplyServiceChangesCanExecute));

            // The info page is shown first with its radio button checked, and no navigation path
            // is published for this first view.
            ContentPresenterService.Content = _wndServiceInfo.RootGrid;
            RadioButtonInfo.IsChecked = true;
        }

        private void RootGrid_Unloaded(object sender, RoutedEventArgs e)
        {
			// A null info page means RootGrid_Loaded never ran, so there is nothing to ask about
			// and nothing to close.
			if (null != _wndServiceInfo)	// Already closed?
			{
				// Either (a) exit the service screen recusively (which results in looping if closing the service screen window no more works).
				if (null != _wndServiceSettings && null != _wndServiceUsers && null != _wndServiceRewinder && null != _wndServiceLogging && null != _wndServiceReport)
				{
					// SettingsChanged
					if (_wndServiceInfo.SettingsChanged || _wndServiceSettings.SettingsChanged || _wndServiceRewinder.SettingsChanged || _wndServiceUsers.SettingsChanged || _wndServiceLogging.SettingsChanged || _wndServiceReport.SettingsChanged)
					{
						// The message and caption texts are looked up as resources by key, and
						// only a Yes answer leads to saving.
						MessageBoxResult _res = TouchMessageBox.Show(this.FindResource("ServiceSettingsChanged").ToString(), this.FindResource("Info").ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question).MessageBoxResult;

						if (_res == MessageBoxResult.Yes)
						{
							// With Yes, every changed page is saved and its configuration file
							// written, the same way the Apply command does.
							CmdHandleApplyServiceChangesExecuted(this, null);
						}
					}
				}
				// Or (b) close without querying for changes.
			}
			// Each page is closed behind its own null check, so one missing page does not stop the
			// others from closing.
			if (null != _wndServiceInfo)
			{
				_wndServiceInfo.Close();
			}
			if (null != _wndServiceSettings)
			{
				_wndServiceSettings.Close();
			}
			if (null != _wndServiceUsers)
			{
				_wndServiceUsers.Close();
			}
			if (null != _wndServiceRewinder)
			{
				_wndServiceRewinder.Close();
			}
			if (null != _wndServiceLogging)
			{
				_wndServiceLogging.Close();
			}
			if (null != _wndServiceReport)
			{
				_wndServiceReport.Close();
			}

		}

        /// <summary>
        /// Each Show handler follows the same steps: it publishes a path string built from the
        /// sub-app name and two resource texts joined by "-&gt;", swaps the page's RootGrid into
        /// the presenter, and sets whether Apply is shown.
        /// </summary>
        private void CmdHandleShowServicePageUsersExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("PageUsers").ToString(), null);

            ContentPresenterService.Content = _wndServiceUsers.RootGrid;
            // Apply is collapsed while the users page is shown; it is visible only on the
            // settings, rewinder, logging and report pages.
            ButtonApply.Visibility = Visibility.Collapsed;
        }

        private void CmdHandleShowServicePageInfoExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("PageInfo").ToString(), null);

            ContentPresenterService.Content = _wndServiceInfo.RootGrid;
            ButtonApply.Visibility = Visibility.Collapsed;
        }

        private void CmdHandleShowServicePageInfoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The info page has no rights check, so the first page shown at load can always be
            // reached.
            e.CanExecute = true;
        }

        /// <summary>
        /// The other pages can be shown when the logged user's profile grants one of the rights
        /// of that page (the admin or the user form of it).
        /// </summary>
        private static bool LoggedUserHasRight(params string[] rights)
        {
            // Returns false when no user is logged in or the user has no profile. Otherwise it
            // walks the profile and returns true at the first right that is assigned and whose
            // Name exactly equals one of the given names. For example, with names {A, B}, a
            // profile holding B unassigned and A assigned gives true; with B unassigned only, it
            // gives false.
            User user = (App.Current as App).Configuration.LoggedUser;
            if (user == null || user.Profile == null)
                return false;
            foreach (UserRight right in user.Profile)
            {
                if (right.IsAssigned && Array.IndexOf(rights, right.Name) >= 0)
                    return true;
            }
            return false;
        }

        private void CmdHandleShowServicePageUsersCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            User user = (App.Current as App).Configuration.LoggedUser;
            // The user null check comes first because the right names are read from the user
            // object before LoggedUserHasRight gets to run its own null check.
            e.CanExecute = user != null && LoggedUserHasRight(user.RIGHT_USER_ADMIN, user.RIGHT_PASSWORD_ADMIN);
        }

        private void CmdHandleShowServicePageSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            User user = (App.Current as App).Configuration.LoggedUser;
            e.CanExecute = user != null && LoggedUserHasRight(user.RIGHT_BASICSETTINGS_ADMIN, user.RIGHT_BASICSETTINGS_USER);
        }

        private void CmdHandleShowServicePageRewinderCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            User user = (App.Current as App).Configuration.LoggedUser;
            // Besides the rights, the rewinder page also needs a place control to exist; Apply
            // writes the rewinder's file through that place control's configuration.
            e.CanExecute = user != null && (App.Current as App).PlaceControl != null && LoggedUserHasRight(user.RIGHT_REWINDERSETTINGS_ADMIN, user.RIGHT_REWINDERSETTINGS_USER);
        }

        private void CmdHandleShowServicePageLoggingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            User user = (App.Current as App).Configuration.LoggedUser;
            // Unlike the settings page, the logging page accepts only the admin form of the basic
            // settings right.
            e.CanExecute = user != null && LoggedUserHasRight(user.RIGHT_BASICSETTINGS_ADMIN);
        }

        private void CmdHandleShowServicePageReportCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            User user = (App.Current as App).Configuration.LoggedUser;
            e.CanExecute = user != null && LoggedUserHasRight(user.RIGHT_REPORTSETTINGS_ADMIN, user.RIGHT_REPORTSETTINGS_USER);
        }

        private void CmdHandleShowServicePageSettingsExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("PageSettings").ToString(), null);

            ContentPresenterService.Content = _wndServiceSettings.RootGrid;
            ButtonApply.Visibility = Visibility.Visible;
        }

        private void CmdHandleShowServicePageRewinderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("Rewinder").ToString(), null);

            ContentPresenterService.Content = _wndServiceRewinder.RootGrid;
            ButtonApply.Visibility = Visibility.Visible;
        }

        private void CmdHandleShowServicePageLoggingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("Logging").ToString(), null);

            ContentPresenterService.Content = _wndServiceLogging.RootGrid;
            ButtonApply.Visibility = Visibility.Visible;
            // The logging page is given the presenter's current ActualHeight after its grid has
            // been placed in the presenter.
            _wndServiceLogging.ParentWindowHeight = ContentPresenterService.ActualHeight;
        }

        private void CmdHandleShowServicePageReportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationCommands.NavigationPath.Execute((App.Current as App).Configuration.ActualSubappName + "->" + this.FindResource("Service").ToString() + "->" + this.FindResource("PageSettings").ToString(), null);

            ContentPresenterService.Content = _wndServiceReport.RootGrid;
            ButtonApply.Visibility = Visibility.Visible;
        }

        private void CmdHandleApplyServiceChangesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Each block below sets ok from its own SaveSettings call and uses it only to decide
            // whether that block writes its files. A failed save therefore skips that page's file
            // writes but does not stop the later pages from being saved.
            bool ok = false;
            // decide which settings to save: database server in another computer or local source or report source
            if (_wndServiceRewinder.SettingsChanged)
            {
                ok = _wndServiceRewinder.SaveSettings();

                if (ok)
                {
                    if ((App.Current as App).PlaceControl != null)
                    {
                        if ((App.Current as App).PlaceControl.Configuration != null)
                        {
                            (App.Current as App).PlaceControl.Configuration.SaveConfigToFile(false);
                        }
                    }
                }
            }

            // A successful save of the settings page writes two files: first the application
            // configuration, then the data server configuration if the server and its
            // configuration exist.
            if (_wndServiceSettings.SettingsChanged)
            {
                ok = _wndServiceSettings.SaveSettings();

                if (ok)
                {
                    if ((App.Current as App).Configuration != null)
                    {
                        (App.Current as App).Configuration.SaveConfigToFile();
                    }
                }

                if (ok)
                {
                    if ((App.Current as App).DataServer != null)
                    {
                        if ((App.Current as App).DataServer.Configuration != null)
                        {
                            (App.Current as App).DataServer.Configuration.SaveConfigToFile(false);
                        }
                    }
                }
            }

            // The logging page writes the same two files as the settings page, in the same order
            // and under the same conditions.
            if (_wndServiceLogging.SettingsChanged)
            {
                ok = _wndServiceLogging.SaveSettings();

                if (ok)
                {
                    if ((App.Current as App).Configuration != null)
                    {
                        (App.Current as App).Configuration.SaveConfigToFile();
                    }
                }

                if (ok)
                {
                    if ((App.Current as App).DataServer != null)
                    {
                        if ((App.Current as App).DataServer.Configuration != null)
                        {
                            (App.Current as App).DataServer.Configuration.SaveConfigToFile(false);
                        }
                    }
                }
            }

            // The report page writes only the data server's report configuration, and only when
            // the server and that configuration exist.
            if (_wndServiceReport.SettingsChanged)
            {
                ok = _wndServiceReport.SaveSettings();

                if (ok)
                {
                    if ((App.Current as App).DataServer != null)
                    {
                        if ((App.Current as App).DataServer.ReportConfiguration != null)
                        {
                            (App.Current as App).DataServer.ReportConfiguration.SaveConfigToFile(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// RootGrid_Unloaded calls the Execute handler with null arguments; that handler reads
        /// neither sender nor e, so the null values are never touched.
        /// </summary>
        private void CmdHandleApplyServiceChangesCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Apply is enabled while any page, including the info and users pages, reports unsaved
            // changes.
            if (_wndServiceInfo.SettingsChanged || _wndServiceSettings.SettingsChanged || _wndServiceRewinder.SettingsChanged || _wndServiceUsers.SettingsChanged || _wndServiceLogging.SettingsChanged || _wndServiceReport.SettingsChanged)
            {
                // This handler reads all six page fields, so it depends on RootGrid_Loaded having
                // created them.
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// The pages are initialised in a fixed order. If one Init throws, the pages after it are
        /// not initialised, the exception is swallowed and the window carries on loading. Calling
        /// this before the pages exist throws on the first page, and that exception is swallowed as
        /// well.
        /// </summary>
        public void Init()
        {
			try
			{
				_wndServiceInfo.Init();
				_wndServiceSettings.Init();
				_wndServiceUsers.Init();
				_wndServiceRewinder.Init();
				_wndServiceLogging.Init();
				_wndServiceReport.Init();
			}
			catch (Exception)
			{
			}
        }
    }
}
