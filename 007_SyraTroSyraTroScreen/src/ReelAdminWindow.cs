/*
 * A WPF window for administering saved reels. The operator picks reels or whole orders in a tree
 * view, then deletes, moves or restores them. Selection events from the tree fill
 * `_selectedReelList`, enable or disable the buttons and fill the info canvas, and the button
 * handlers work on that list. Delete and move run on a `BackgroundWorker` while the window is
 * disabled and shows a wait cursor. When the worker completes, and also after a restore, `Init`
 * reloads the tree from the data server.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyraTro.Commands;
using SyraTro.Data;
using SyraTro.HMI.Utilities;
using SyraTro.HMI.Utilities.EventArguments;

namespace SyraTro.SyraTroScreen
{
  public partial class ReelAdminWindow : Window
  {
    /// <summary>
    /// The reels the Delete, Move and Restore buttons act on, or null when nothing is selected.
    /// After an order selection it refers to the very list object from the event args, so a later
    /// `Clear()` on it empties that object too.
    /// </summary>
    private List<AvailableReel> _selectedReelList;

    public ReelAdminWindow()
    {
      this.InitializeComponent();
    }

    private void RootGrid_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void RootGrid_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    protected void ReelTreeView_ReelSelectedEvent(object sender, ReelEventArgs e)
    {
      var selectedItem = e.Reel;
      // Delete and Move are enabled exactly when a reel is selected. Restore is set further down
      // and only when a reel is present.
      this.ButtonDelete.IsEnabled = this.ButtonMove.IsEnabled = selectedItem != null;
      if (_selectedReelList != null)
      {
        _selectedReelList.Clear();
      }
      _selectedReelList = null;

      if (selectedItem != null)
      {
        _selectedReelList = new List<AvailableReel>();
        _selectedReelList.Add(selectedItem);
        // Restore is offered only when the selected reel is marked as deleted.
        this.ButtonRestore.IsEnabled = selectedItem.IsDeleted;

        // A single reel shows the date, last step and path rows, which the order handler hides.
        this.CanvasReelInfo.Visibility = Visibility.Visible;
        this.LabelDate.Visibility =
          this.LabelDateDescr.Visibility = Visibility.Visible;
        this.LabelLastStep.Visibility =
          this.LabelLastStepDescr.Visibility = Visibility.Visible;
        this.LabelPath.Visibility =
          this.LabelPathDescr.Visibility = Visibility.Visible;

        this.LabelOrdername.Content = selectedItem.Ordername;
        this.LabelCustomer.Content = selectedItem.Customer;
        this.LabelMachine.Content = selectedItem.Machine;
        this.LabelDate.Content = selectedItem.Endtime;
        this.LabelLastStep.Content = selectedItem.LastProcessStepId;
        this.LabelPath.Content = selectedItem.Path;
      }
      else
      {
        this.CanvasReelInfo.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Handles selection of a whole order and has three cases: a null list clears the selection, an
    /// empty list hides the info and disables the buttons, and any other list becomes the
    /// selection. For example, with three reels Delete and Move are enabled, the path row is hidden
    /// and Restore is disabled. With exactly one reel, the path and Restore follow that reel.
    /// </summary>
    protected void ReelTreeView_OrderSelectedEvent(object sender, ReelListEventArgs e)
    {
      var selectedItemList = e.Reels;
      if (selectedItemList == null)
      {
        if (_selectedReelList != null)
        {
          _selectedReelList.Clear();
        }
        _selectedReelList = null;

        this.CanvasReelInfo.Visibility = Visibility.Hidden;
        // `0 != 0` evaluates to false and `1 != 0` to true. They are used throughout as boolean
        // literals.
        this.ButtonDelete.IsEnabled = this.ButtonMove.IsEnabled =
          this.ButtonRestore.IsEnabled = 0 != 0;
        return;
      }

      if (selectedItemList.Count > 0)
      {
        _selectedReelList = selectedItemList;
        this.ButtonDelete.IsEnabled = 
          this.ButtonMove.IsEnabled = 1 != 0;

        this.CanvasReelInfo.Visibility = Visibility.Visible;
        this.LabelDate.Visibility =
          this.LabelDateDescr.Visibility = Visibility.Hidden;
        this.LabelLastStep.Visibility =
          this.LabelLastStepDescr.Visibility = Visibility.Hidden;
        if (selectedItemList.Count == 1)
        {
          this.LabelPath.Visibility =
            this.LabelPathDescr.Visibility = Visibility.Visible;
          this.LabelPath.Content = selectedItemList[0].Path;
          this.ButtonRestore.IsEnabled = selectedItemList[0].IsDeleted;
        }
        else
        {
          this.LabelPath.Visibility =
            this.LabelPathDescr.Visibility = Visibility.Hidden;
          this.LabelPath.Content = "";
          this.ButtonRestore.IsEnabled = 0 != 0;
        }

        // Order-level fields are taken from the first reel in the list. The operator label is
        // filled here but not in the single-reel handler.
        this.LabelOrdername.Content = selectedItemList[0].Ordername;
        this.LabelCustomer.Content = selectedItemList[0].Customer;
        this.LabelMachine.Content = selectedItemList[0].Machine;
        this.LabelOperator.Content = selectedItemList[0].Operator;
      }
      else
      {
        this.CanvasReelInfo.Visibility = Visibility.Hidden;

        this.ButtonDelete.IsEnabled = this.ButtonMove.IsEnabled =
          this.ButtonRestore.IsEnabled = 0 != 0;
      }
    }

    /// <summary>
    /// Asks for confirmation and, on OK, deletes the selected reels' orders on a background worker.
    /// Any exception thrown while setting this up is swallowed by the empty catch.
    /// </summary>
    private void ButtonDelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (_selectedReelList != null)
        {
          var result = TouchMessageBox.Show(this.FindResource("AdminDeleteText").ToString(),
            this.FindResource("AdminDeleteMessageTitle").ToString(),
            MessageBoxButton.OKCancel, MessageBoxImage.Warning, 0 != 0, 0 != 0, "");
          if (result.MessageBoxResult == MessageBoxResult.OK)
          {
            // `DoWork` runs on a thread-pool thread. `RunWorkerCompleted` is raised back on the UI
            // thread because the worker is started from it.
            BackgroundWorker copyThread = new BackgroundWorker();
            copyThread.DoWork += new DoWorkEventHandler(DeleteThread_DoWork);
            copyThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Thread_RunWorkerCompleted);
            copyThread.WorkerReportsProgress = 1 != 0;
            // The wait cursor and the disabled window block further clicks while the worker runs.
            // `Thread_RunWorkerCompleted` undoes both.
            Mouse.OverrideCursor = Cursors.Wait;
            this.IsEnabled = 0 != 0;

            copyThread.RunWorkerAsync();
          }
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// Lets the operator choose a target path in a modal dialog, then moves the selected reels'
    /// orders there on a background worker.
    /// </summary>
    private void ButtonMove_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (_selectedReelList != null)
        {
          OrderMovePathWindow orderMoveWin = new OrderMovePathWindow();
          orderMoveWin.ShowDialog();
          // An empty Path means the dialog was cancelled or left without a target, so nothing is moved.
          if (!string.IsNullOrEmpty(orderMoveWin.Path))
          {
            BackgroundWorker moveThread = new BackgroundWorker();
            moveThread.DoWork += new DoWorkEventHandler(MoveThread_DoWork);
            moveThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Thread_RunWorkerCompleted);
            moveThread.WorkerReportsProgress = 1 != 0;
            Mouse.OverrideCursor = Cursors.Wait;
            this.IsEnabled = 0 != 0;

            // The path travels as the worker argument and is read back in `MoveThread_DoWork`
            // through `e.Argument`.
            moveThread.RunWorkerAsync(orderMoveWin.Path);
          }
        }
      }
      catch
      {
      }
      finally
      {
        // This sets the window's own cursor. The wait indicator comes from `Mouse.OverrideCursor`,
        // which takes precedence and is reset only in the completion handler.
        this.Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Restores each selected reel synchronously through the shared `SetReelRestore` command. The
    /// finally block disables Restore and reloads the tree even when a command throws.
    /// </summary>
    private void ButtonRestore_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (_selectedReelList != null)
        {
          foreach (var selectedItem in _selectedReelList)
          {
            SyraTro.Commands.NavigationCommands.SetReelRestore.Execute(selectedItem, null);
          }
        }
      }
      catch
      {
      }
      finally
      {
        this.ButtonRestore.IsEnabled = 0 != 0;
        Init();
      }
    }

    /// <summary>
    /// Shared completion handler for both the delete and move workers. It reloads the tree, clears
    /// the cursor override and re-enables the window.
    /// </summary>
    void Thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      Init();
      Mouse.OverrideCursor = Cursors.Arrow;
      this.IsEnabled = 1 != 0;
    }

    /// <summary>
    /// Deletes each selected reel's order by its `OrderId`. The server connection is checked again
    /// for every reel, so reels reached after a disconnect are skipped without a message. Each
    /// failure result maps to its own message text, and any other result shows nothing.
    /// </summary>
    void DeleteThread_DoWork(object sender, DoWorkEventArgs e)
    {
      if (_selectedReelList != null)
      {
        foreach (var selectedItem in _selectedReelList)
        {
          if (((App) Application.Current).IsDataserverConnected)
          {
            if (((App) Application.Current).DataServer != null)
            {
              var opResult =
                ((App) Application.Current).DataServer.DeleteOrder(selectedItem.OrderId);
              if (opResult == OrderFileOpResult.OfoDBerror)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteDbError").ToString(),
                  this.FindResource("AdminDeleteMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if(opResult == OrderFileOpResult.OfoHelperFileError)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteHelperError").ToString(),
                  this.FindResource("AdminDeleteMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if (opResult == OrderFileOpResult.OfoOrderIsDeleted)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteIsDeleted").ToString(),
                  this.FindResource("AdminDeleteMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if (opResult == OrderFileOpResult.OfoUnknown)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteUnknown").ToString(),
                  this.FindResource("AdminDeleteMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Works like the delete worker but calls `MoveOrder` with the target path from the worker
    /// argument. It adds a message for a missing target path and reuses the delete texts for
    /// database, already-deleted and unknown errors, under the move title.
    /// </summary>
    void MoveThread_DoWork(object sender, DoWorkEventArgs e)
    {
      if (_selectedReelList != null)
      {
        foreach (var selectedItem in _selectedReelList)
        {
          if (((App) Application.Current).IsDataserverConnected)
          {
            if (((App) Application.Current).DataServer != null)
            {
              var opResult =
                ((App) Application.Current).DataServer.MoveOrder(selectedItem.OrderId, e.Argument.ToString());
              if (opResult == OrderFileOpResult.OfoDBerror)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteDbError").ToString(),
                  this.FindResource("AdminMoveMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if (opResult == OrderFileOpResult.OfoOrderIsDeleted)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteIsDeleted").ToString(),
                  this.FindResource("AdminMoveMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if ((opResult == OrderFileOpResult.OfoTargetPathNotExist))
              {
                TouchMessageBox.Show(this.FindResource("AdminMovePathNoExist").ToString(),
                  this.FindResource("AdminMoveMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
              else if (opResult == OrderFileOpResult.OfoUnknown)
              {
                TouchMessageBox.Show(this.FindResource("AdminDeleteUnknown").ToString(),
                  this.FindResource("AdminMoveMessageTitle").ToString(), MessageBoxButton.OK,
                  MessageBoxImage.Error, 0 != 0, 0 != 0, "");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Hides the info canvas and reloads the tree with the summary of orders in `Saved` mode. If
    /// the server is not connected or absent, the tree keeps the list it already has.
    /// </summary>
    public void Init()
    {
      CanvasReelInfo.Visibility = Visibility.Hidden;
      if (((App) Application.Current).IsDataserverConnected)
      {
        if (((App) Application.Current).DataServer != null)
        {
          var availableReelList =
            ((App) Application.Current).DataServer.GetOrderAdminSummary(ReeldataMode.Saved);
          this.ReelTreeView.ReelList = availableReelList;
        }
      }
    }
  }
}
