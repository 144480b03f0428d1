using System;
using System.Collections.Generic;
using System.Windows;
using SyraTro.Misc;
using SyraTro.HMI.UserManager;
using SyraTro.HMI.RollMap;
using SyraTro.Data.Query;
using SyraTro.HMI.Utilities;
using SyraTro.Reel;
using System.Management;
using SyraTro.Logging;
using System.Windows.Forms;
using SyraTro.Placement;

namespace SyraTro.SyraTroScreen
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		// The window's elements, built in code by InitializeComponent (MainWindow.ProtocolAndLayout); there is no MainWindow.xaml.
		private MainWindow mainWindow;
		private bool _contentLoaded;
		private System.Windows.Controls.Grid RootGrid;
		private System.Windows.Controls.ColumnDefinition TabButtonColumn;
		private System.Windows.Controls.RowDefinition TitleBarRow, NavigationBarRow;
		private System.Windows.Controls.ContentPresenter ContentPresenterTitleBar, ContentPresenterNavigationBar, ContentPresenterVerticalButtonBarGlobal, ContentPresenterVerticalButtonBarEdit, ContentPresenterMain;
		private System.Windows.Controls.Canvas CanvasMain;
		private System.Windows.Shapes.Rectangle RectangleMainBorderShadow;

		/// <summary>
		/// fenster, die von der hauptseite aufgerufen werden
		/// </summary>
		public TitleBar _wndTitleBar;                        // title bar head
		private NavigationBar _wndNavigationBar;            // navigation bar feet
		private TabButtonBarGlobal _wndTabButtonBarGlobal;      // namevalue controls fuer globale buttonbar (standard auf allen seiten)
		private TabButtonBarEdit _wndTabButtonBarEdit;         // namevalue controls fuer edit buttonbar
		private TabButtonBarRewind _wndTabButtonBarRewind;       // namevalue controls fuer rewind buttonbar
		private TabButtonBarReport _wndTabButtonBarReport;       // namevalue controls fuer report buttonbar
		private TabButtonBarEmpty _wndTabButtonBarEmpty;        // leere button bar fuer details toleranzen etc.
		/// <summary>
		/// The views below are created in the constructor with no arguments, so their order among
		/// themselves carries no dependency.
		/// </summary>
		private JobManager _wndJobmanager;
		private ReelAdminWindow _wndReelAdmin;
		private RollMapEdit _wndRollMapEdit;
		private RollMapRewind _wndRollMapRewind;
		private ServiceWindow _wndService;

		/// <summary>
		/// Time the data distribution may spend on its first connection, in seconds (120 s, two
		/// minutes).
		/// </summary>
		private const int _timeOutSecondsDataDistConnect = 120;      // timeout, that the data distribution tries to establish a connection
		/// <summary>
		/// A reconnect gets much less time than the first connect (5 s against 120 s), so a lost
		/// link is noticed quickly.
		/// </summary>
		private const int _timeOutSecondsDataDistReconnect = 5;      // timeout, that the data distribution tries to re-establish a connection
		/// <summary>
		/// Time allowed for the TwinCAT connection to come up, in seconds (60 s, one minute).
		/// </summary>
		private const int _timeOutSecondsTwinCATConnect = 60;      // timeout for establishing the TwinCAT connection

		// default operator
		private const string _defaultOperator = "Operator";
		private const string _defaultOperatorPassword = "<default-operator-password>";

		/// <summary>
		/// Builds every child window once, so each field holds one instance for the life of the
		/// main window. InitializeComponent runs first so the elements from the XAML exist before
		/// the children are created.
		/// </summary>
		public MainWindow()
		{
			// Initialize window

			InitializeComponent();

			// Create the needed windows

			//***** Title
			_wndTitleBar = new TitleBar();

			//***** Navigation Bar
			_wndNavigationBar = new NavigationBar();

			//***** Tab buttons
			_wndTabButtonBarEdit = new TabButtonBarEdit();
			// The global bar takes the title bar in its constructor, so the title bar must be
			// built before this line; moving it later would hand over a null reference.
			_wndTabButtonBarGlobal = new TabButtonBarGlobal(_wndTitleBar);
			_wndTabButtonBarRewind = new TabButtonBarRewind();
			_wndTabButtonBarReport = new TabButtonBarReport();
			_wndTabButtonBarEmpty = new TabButtonBarEmpty();

			//***** Job manager
			_wndJobmanager = new JobManager();

			//***** Reel admin
			_wndReelAdmin = new ReelAdminWindow();

			//***** RollMap edit view
			_wndRollMapEdit = new RollMapEdit();

			//***** RollMap rewind view
			_wndRollMapRewind = new RollMapRewind();

			//***** Config
			_wndService = new ServiceWindow();
		}

		/// <summary>
		/// velocity of roll moved in rewind mode
		/// </summary>
		private void _wndRollMapRewind_VelocityChangedEvent(double velocity, string unit)
		{
		}
	}
}
