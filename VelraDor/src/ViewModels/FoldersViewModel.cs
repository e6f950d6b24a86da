/*
 * Lists saved tax-rate locations grouped by their MonthYear value and lets the user select rows to
 * share, delete or export them. RefreshItems loads records from App.Database into SavedLocations,
 * the complete grouped list, and UpdateListContent builds ExpandedLocations from it, which is what
 * the ListView shows; a collapsed group appears there as a header with no rows. The Do* button
 * methods check that rows are selected, store the action name in _LastCommand and call DoExecute,
 * which awaits the matching private worker. Each worker loops on the thread pool, reports progress
 * through the wait overlay and returns to the main thread with Device.BeginInvokeOnMainThread.
 * DoCancel reaches a running loop through the shared _Cancellation token source.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Essentials;

using VelraDor.Data;
using VelraDor.Interfaces;
using VelraDor.Models;
using VelraDor.Views;

using Location = VelraDor.Data.Location;

#pragma warning disable 0067

namespace VelraDor.ViewModels
{
    public class FoldersViewModel : ViewModel, INotifyPropertyChanged
    {
        #region Public Properties 

        // Use ObservableCollection so that inserts, deletions and clears are smooth in the ListView display
        private ObservableCollection<LocationGroup> _SavedLocations;
        /// <summary>
        /// The full grouped list of every saved location. Selection counts and all three actions
        /// read this collection, so rows in collapsed groups are included.
        /// </summary>
        public ObservableCollection<LocationGroup> SavedLocations
        {
            get { return _SavedLocations; }
            set { this.SetProperty(ref _SavedLocations, value); }
        }
        private ObservableCollection<LocationGroup> _ExpandedLocations;
        /// <summary>
        /// The grouped list actually bound to the ListView. UpdateListContent rebuilds it by
        /// writing the field directly, so no PropertyChanged is raised for it; the ListView gets
        /// the new list through ItemsSource instead.
        /// </summary>
        public ObservableCollection<LocationGroup> ExpandedLocations
        {
            get { return _ExpandedLocations; }
            set { this.SetProperty(ref _ExpandedLocations, value); }
        }

        // Flag indicating there are no foldered tax rate calculations to be displayed
        private bool _IsEmpty = true;
        /// <summary>
        /// RefreshItems and _SetSelectionMode both recompute this flag.
        /// </summary>
        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set { this.SetProperty(ref _IsEmpty, value); }
        }

        // Used to set page tile and result type
        private bool _IsSelectionMode = false;
        public bool IsSelectionMode
        {
            get { return _IsSelectionMode; }
            set
            {
                // Setting the inverse here keeps IsNotSelectionMode equal to !IsSelectionMode on
                // every change, so bindings can use either flag.
                this.SetProperty(ref _IsSelectionMode, value);
                IsNotSelectionMode = !_IsSelectionMode;
            }
        }
        // Used to inverse mode
        private bool _IsNotSelectionMode = true;
        public bool IsNotSelectionMode
        {
            get { return _IsNotSelectionMode; }
            set { this.SetProperty(ref _IsNotSelectionMode, value); }
        }

        // Accessor for executing page actions
        private string _ButtonExecuteText = "";
        public string ButtonExecuteText
        {
            get { return _ButtonExecuteText; }
            set { this.SetProperty(ref _ButtonExecuteText, value); }
        }

        /// <summary>
        /// Scans every row of SavedLocations on each read, so it is true when at least one row is
        /// selected, even inside a collapsed group. SavedLocations must already be set, which the
        /// constructor ensures by calling RefreshItems.
        /// </summary>
        public bool AnyItemSelected
        {
            get
            {
                return SavedLocations.Any(g => g.Any(l => l.IsSelected == true));
            }
        }

        /// <summary>
        /// Computed from AnyItemSelected and raises no change notice of its own. Every method that
        /// changes selection therefore calls OnPropertyChanged("SelectIcon") itself.
        /// </summary>
        public string SelectIcon
        {
            get
            {
                if (!AnyItemSelected)
                    return "IconCheckAll";
                else
                    return "IconUncheckAll";
            }
        }

        /// <summary>
        /// Follows the same rule as SelectIcon: "Select All" when nothing is selected, "Clear All"
        /// otherwise, with the change notice raised by the selection methods.
        /// </summary>
        public string SelectBtnText
        {
            get
            {
                if (!AnyItemSelected)
                    return "Select All";
                else
                    return "Clear All";
            }
        }

        // Commands
        public Command SelectAllCommand { get; private set; }
        public Command ClearAllCommand { get; private set; }
        public Command ExecuteCommand { get; private set; }
        public Command ShareCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command EditCommand { get; private set; }
        public Command SelectCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ExportCommand { get; private set; }

        // Used to set view mode back to original upon completion of edit actions
        private string _LastCommand = "";
        /// <summary>
        /// _LastCommand holds the pending action ("DoShare", "DoDelete", "DoExport" or empty).
        /// _LastCommandBusy holds the action DoExecute is currently running and is empty when idle.
        /// </summary>
        private string _LastCommandBusy = "";

        #endregion

        #region Private Properties 

        /// <summary>
        /// Resolved once, when the view model is created, from the implementation registered with
        /// Xamarin.Forms DependencyService.
        /// </summary>
        private readonly ISharing _SharingService = Xamarin.Forms.DependencyService.Get<ISharing>();

        #endregion

        #region ViewModel Constructor 

        /// <summary>
        /// Takes page controls that this view model drives directly: it sets the ListView source
        /// and templates, edits the toolbar, and raises or lowers the wait overlay inside the page
        /// grid.
        /// </summary>
        public FoldersViewModel(Grid page, ListView listView, IList<ToolbarItem> toolbar, AbsoluteLayout waitContainer,
            Label waitLabel, Label waitSublabel)
        {
            // These fields must be stored before RefreshItems runs, because UpdateListContent uses
            // _ListView and _PageContainer.
            _ListView = listView;
            _Toolbar = toolbar;
            _Wait = waitContainer;
            _WaitLabel = waitLabel;
            _WaitSublabel = waitSublabel;
            _PageContainer = page;

            CancelCommand = new Command(() => DoCancel());
            SelectAllCommand = new Command(() => DoSelectAll());
            ClearAllCommand = new Command(() => DoClearAll());
            ShareCommand = new Command(() => DoShare());
            DeleteCommand = new Command(() => DoDelete());
            ExportCommand = new Command(() => DoExport());

            // Must run before _SetSelectionMode, which iterates SavedLocations and
            // ExpandedLocations.
            RefreshItems();

            // Starts in normal mode. If the page supplied toolbar items, the first one is removed
            // and kept so it can be reused as the Cancel button later. If the toolbar is empty,
            // this call returns early and leaves templates and title unchanged.
            _SetSelectionMode(false);
        }

        #endregion

        #region Data Methods

        /// <summary>
        /// Rebuilds both lists from the database. A new group starts whenever a record's MonthYear
        /// differs from the previous record's, so the grouping relies on GetLocations returning
        /// records ordered by MonthYear. For example, months A, A, B, A produce three groups: A, B,
        /// A.
        /// </summary>
        public void RefreshItems()
        {
            var locations = App.Database.GetLocations();

            // Is list empty?
            IsEmpty = (locations == null || locations.Count() == 0);

            // Replaces the collection through the setter, which raises PropertyChanged. Any
            // earlier expansion and selection state is discarded along with the old groups.
            SavedLocations = new ObservableCollection<LocationGroup>();

            LocationGroup groupItem = null;

            foreach (Location l in locations)
            {
                // If this is a new group of months, create a new group
                if (l.MonthYear != groupItem?.Title)
                {
                    // If this is the next group, append the previous group to the results
                    if (groupItem != null)
                        SavedLocations.Add(groupItem);

                    // Groups are created expanded here, but the UpdateListContent(true) call at
                    // the end collapses every one of them.
                    groupItem = new LocationGroup(l.MonthYear, true);
                }

                // Each record loaded for this list is marked as coming from the list and already
                // saved.
                l.RecordSource = Location.LocationRecordSource.List;
                l.RecordState = Location.LocationRecordState.Saved;

                // Every row starts unselected, so a refresh clears any selection.
                var selectedLocation = new SelectedListItem<Location>()
                {
                    Item = l,
                    IsSelected = false
                };

                // If the tax rates for this record is not currently active set row color to red
                if (!l.IsCurrentRate())
                {
                    // Rows whose rate is no longer current get the expired colours; all other rows
                    // get the normal white, blue and dark-text scheme.
                    selectedLocation.CellBackgroundColor = Styling.ExpiredRowColor;
                    selectedLocation.DateComponentTextColor = Styling.ExpiredColor;
                    selectedLocation.FieldComponentTextColor = Styling.ExpiredColor;
                }
                else
                {
                    selectedLocation.CellBackgroundColor = Styling.White;
                    selectedLocation.DateComponentTextColor = Styling.Blue;
                    selectedLocation.FieldComponentTextColor = Styling.DarkText;
                }

                groupItem.Add(selectedLocation);
            }

            // Append last group to results
            if (groupItem != null)
                SavedLocations.Add(groupItem);

            // Passing true means every group is shown collapsed after each refresh.
            UpdateListContent(true);
        }

        /// <summary>
        /// For each saved group, creates a new display group with the same title and selection
        /// flag. Rows are copied only when the group is expanded. The row objects are the same
        /// instances held in SavedLocations, so a row's IsSelected is shared by both lists. The
        /// group objects are distinct, so a group's flag has to be written to both.
        /// </summary>
        public void UpdateListContent(bool collapseAll = false)
        {
            _ExpandedLocations = new ObservableCollection<LocationGroup>();

            foreach (LocationGroup g in _SavedLocations)
            {
                var expanded = (!collapseAll && g.Expanded);
                // Writing the result back to the saved group keeps it collapsed in later rebuilds
                // when collapseAll was true.
                g.Expanded = expanded;

                var groupItem = new LocationGroup(g.Title, expanded);
                groupItem.IsSelected = g.IsSelected;

                if (expanded)
                    foreach (SelectedListItem<Location> l in g)
                        groupItem.Add(l);

                _ExpandedLocations.Add(groupItem);
            }

            // Because the field was assigned without notification, the new list reaches the view
            // only through this assignment.
            _ListView.ItemsSource = _ExpandedLocations;

            _PageContainer.ForceLayout();
        }

        public void ToggleGroup(LocationGroup group, bool expanded)
        {
            // Finds the saved group by Title. The title must exist in SavedLocations, otherwise
            // FirstOrDefault returns null and this line throws. Other groups keep their expansion
            // state because the rebuild passes false.
            _SavedLocations.FirstOrDefault(g => g.Title == group.Title).Expanded = expanded;

            UpdateListContent(false);
        }

        /// <summary>
        /// The passed group may be a collapsed display group with no rows. The loop over the
        /// matching saved group is what selects the hidden rows, and both group objects get the
        /// flag.
        /// </summary>
        public void ToggleGroupSelection(LocationGroup group, bool selected)
        {
            group.IsSelected = selected;
            var saveGroup = _SavedLocations.FirstOrDefault(g => g.Title == group.Title);
            saveGroup.IsSelected = selected;

            foreach (SelectedListItem<Location> l in group)
                l.IsSelected = selected;

            foreach (SelectedListItem<Location> l in saveGroup)
                l.IsSelected = selected;

            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        /// <summary>
        /// Finds the row by IndexOf, first in the saved groups and then in the display groups,
        /// stopping at the first match in each. The parent group's IsSelected is not updated, so a
        /// group header can stay selected while some of its rows are not.
        /// </summary>
        public void ToggleItemSelection(SelectedListItem<Location> location, bool selected)
        {
            foreach (LocationGroup saveGroup in _SavedLocations)
            {
                var i = saveGroup.IndexOf(location);
                if (i > -1)
                {
                    saveGroup[i].IsSelected = selected;
                    break;
                }
            }

            foreach (LocationGroup expandedGroup in _ExpandedLocations)
            {
                var i = expandedGroup.IndexOf(location);
                if (i > -1)
                {
                    expandedGroup[i].IsSelected = selected;
                    break;
                }
            }

            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        #endregion

        #region Button Regions

        public void DoCancel()
        {
            // Cancels the token of the running action, if any, then leaves selection mode, which
            // clears all selections and _LastCommand.
            _Cancellation?.Cancel();

            // Cancel selection mode
            _SetSelectionMode(false);

            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        /// <summary>
        /// Works in two steps. The first call only enters selection mode and selects nothing. Later
        /// calls toggle: if any row is selected, everything is cleared; otherwise everything is
        /// selected. For example, with 1 of 5 rows selected, all 5 end up unselected.
        /// </summary>
        public void DoSelectAll()
        {
            // If not in selection mode, set page to selection mode then select all rows
            if (!IsSelectionMode)
            {
                _SetSelectionMode(true);
                return;
            }

            // Rows in collapsed groups are counted and changed too, because the loop below runs
            // over SavedLocations.
            var selected = !AnyItemSelected;

            foreach (LocationGroup saveGroup in SavedLocations)
            {
                saveGroup.IsSelected = selected;

                foreach (SelectedListItem<Location> l in saveGroup)
                    l.IsSelected = selected;
            }

            foreach (LocationGroup expandedGroup in ExpandedLocations)
            {
                expandedGroup.IsSelected = selected;

                foreach (SelectedListItem<Location> l in expandedGroup)
                    l.IsSelected = selected;
            }

            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        /// <summary>
        /// Clears the group flags and row flags in both lists but stays in selection mode.
        /// </summary>
        public void DoClearAll()
        {
            foreach (LocationGroup saveGroup in SavedLocations)
            {
                saveGroup.IsSelected = false;

                foreach (SelectedListItem<Location> l in saveGroup)
                    l.IsSelected = false;
            }

            foreach (LocationGroup expandedGroup in ExpandedLocations)
            {
                expandedGroup.IsSelected = false;

                foreach (SelectedListItem<Location> l in expandedGroup)
                    l.IsSelected = false;
            }

            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        /// <summary>
        /// Shows a popup and stops when no row is selected. Otherwise it records the action and
        /// starts it right away through DoExecute.
        /// </summary>
        public void DoShare()
        {
            if (IsEmpty || !AnyItemSelected)
            {
                App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok");
                return;
            }

            _LastCommand = "DoShare";

            DoExecute();
        }

        public void DoDelete()
        {
            if (IsEmpty || !AnyItemSelected)
            {
                App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok");
                return;
            }

            // Same guard as DoShare; the confirmation prompt for the delete is shown later, in
            // _DoDelete.
            _LastCommand = "DoDelete";

            DoExecute();
        }

        public void DoExport()
        {
            if (IsEmpty || !AnyItemSelected)
            {
                App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok");
                return;
            }

            // Same guard as DoShare; storage and permission checks happen later, in _DoExportCSV.
            _LastCommand = "DoExport";

            DoExecute();
        }

        /// <summary>
        /// An async void handler: the caller does not wait for it, and only
        /// OperationCanceledException is caught here.
        /// </summary>
        public async void DoExecute()
        {
            // Prevent trying to double-click the execute command (send message twice)
            if (_LastCommand == _LastCommandBusy) return;
            // Repeating the action that is already running returns at once, for example a second
            // Delete tap during a delete. With no pending action both names are empty, so the
            // method also does nothing.
            _LastCommandBusy = _LastCommand;

            // Each run gets a fresh token source, and DoCancel cancels whichever source was stored
            // last. Task.Run throws OperationCanceledException only if the token is cancelled
            // before the work starts; the loops themselves return instead of throwing.
            _Cancellation = new CancellationTokenSource();

            try
            {
                if (_LastCommand == "DoShare")
                {
                    await _DoShare(_Cancellation.Token);
                }
                else if (_LastCommand == "DoDelete")
                {
                    await _DoDelete(_Cancellation.Token);
                }
                else if (_LastCommand == "DoExport")
                {
                    await _DoExportCSV(_Cancellation.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Do nothing, user canceled
            }

            // Reached after the worker finishes or is cancelled. Save and share prompts are queued
            // to the main thread before the worker's task completes, so this can run while those
            // prompts are still open.
            _LastCommandBusy = "";
        }


        #endregion

        #region File Methods

        // Export to CSV format
        private async Task _DoExportCSV(CancellationToken cancel)
        {
            // This can only be done if external storage is available
            if (!App.FileService.IsEnabled())
            {
                // Export stops here when App.FileService reports storage as unavailable.
                App.Log(">>>>> Xamarin.ListViewModel._DoExportCSV() -> External Storage Unavailable - Not Mounted");

                await App.Popup.Show("Storage Unavailable", "Writeable storage is unavailable (unmounted or readonly)", null, null, "Ok");

                return;
            }

            // This can only be done after required access permissions are granted
            if (!App.FileService.IsPermitted())
            {
                App.Log(">>>>> Xamarin.ListViewModel._DoExportCSV() -> Permissions Not Set");

                // Replaces any earlier callback. On a granted permission it restarts the whole
                // export with a new token source. On permanent denial it offers to open the app
                // settings, where the popup's "true" answer means Yes. A plain denial does
                // nothing.
                App.FileService.OnPermissionsResult = async e =>
                {
                    App.Log(">>>>> Xamarin.ListViewModel._DoExportCSV() -> Android Permission Request Result: " + e.Success.ToString());

                    if (e.Success)
                    {
                        _Cancellation = new CancellationTokenSource();
                        await _DoExportCSV(_Cancellation.Token);
                    }
                    else if (e.PermanentlyDenied)
                    {
                        var confirmInput = await App.Popup.Show("Permissions Denied",
                            "Storage permissions are disabled for this application. To enable, open your device settings and " +
                            "select this app, then select 'Storage' under permissions. Would you like to go there now?",
                            "Yes", "No");

                        if (confirmInput == "true")
                            App.FileService.RedirectToAppSettings();
                    }

                };

                // After the request this call returns, so DoExecute finishes; the export continues
                // only through the callback.
                App.FileService.RequestPermission("android.permission.WRITE_EXTERNAL_STORAGE");

                return;
            }

            // Counts selected rows across all saved groups, including collapsed ones. The loop
            // below uses this as its stop count.
            var count = 0;
            foreach (LocationGroup locationGroup in SavedLocations)
                foreach (SelectedListItem<Location> l in locationGroup)
                    if (l.IsSelected) count++;

            if (count == 0)
            {
                await App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok");
                return;
            }

            // Run on thread pool to prevent blocking UI
            await Task.Run(() =>
            {
                // Builds the CSV text on the thread pool. The token passed to Task.Run only
                // prevents a cancelled start, so the loop checks it itself.
                App.Log(">>>>> Xamarin.ListViewModel._DoExportCSV() -> Running Build CSV Task " + ThreadState.IsOnMainThread().ToString());

                // The wait indicator helpers queue their UI work to the main thread, so they can
                // be called from here.
                _ShowWaitIndicator("Please Wait...");

                var fileText = new StringBuilder();

                // The file is the header line followed by one CSVValues line per selected row.
                fileText.AppendLine(Location.CSVHeader);

                // doCount is the number of selected rows still to write. loopCount counts every
                // row visited, selected or not.
                var doCount = count;
                var loopCount = 0;

                foreach (LocationGroup locationGroup in SavedLocations)
                {
                    // Once every selected row is written, the remaining groups are skipped, and
                    // the inner break stops the current group.
                    if (doCount > 0)
                    {
                        foreach (SelectedListItem<Location> l in locationGroup)
                        {
                            loopCount++;

                            if (l.IsSelected)
                            {
                                // Cancellation and progress are checked only when a selected row
                                // falls on a loopCount that is a multiple of 10. For example, with
                                // count 40 and 12 rows written, doCount is 28 and the text is
                                // "Completed 30%" (floor of 12/40 × 100) with "12 of 40".
                                if (loopCount % 10 == 0)
                                {
                                    if (cancel.IsCancellationRequested)
                                    {
                                        // Returning from the lambda ends the task normally. The
                                        // overlay is hidden and selection mode stays on.
                                        _EndWaitIndicator(false);
                                        return;
                                    }

                                    _SetWaitIndicatorText($"Completed {(int)Math.Floor((Convert.ToDouble(count - doCount) / Convert.ToDouble(count)) * 100)}%", Convert.ToString(count - doCount) + " of " + Convert.ToString(count));
                                }

                                fileText.AppendLine(l.Item.CSVValues);

                                doCount--;

                                if (doCount == 0) break;
                            }
                        }
                    }
                }

                _SetWaitIndicatorText("Finalizing...", "");

                // Invoke back on main thread to prevent blocking UI
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The overlay is hidden before the save prompt is shown.
                    _EndWaitIndicator(false);

                    // The name comes from the current culture's short date and time, with "/"
                    // turned into "-", spaces into "_" and ":" into "-"; for example a time of
                    // "1:05 PM" becomes "1-05_PM". The name has only minute resolution, so two
                    // exports in the same minute use the same name, which is handled by the
                    // FileExists branch.
                    var filename = $"SalesTaxLocations_{DateTime.Now.ToShortDateString().Replace("/", "-")}_{DateTime.Now.ToShortTimeString().Replace(" ", "_").Replace(":", "-")}.csv";

                    // Prompt to Save file
                    if (App.FileService.FileExists(filename))
                    {
                        var message = "File Exists: " + App.FileService.GetSaveFileLocationText(filename) + ". File Exists, Overwrite?";

                        // The popup answers with strings; "false" or "cancelled" aborts the save
                        // and leaves selection mode on.
                        var confirmInput = await App.Popup.Show(String.Empty, message, "Ok", "Cancel");
                        if (confirmInput == "false" || confirmInput == "cancelled") return;
                    }
                    else
                    {
                        var message = App.FileService.GetSaveFileLocationText(filename);

                        var confirmInput = await App.Popup.Show("Save file?", message, "Ok", "Cancel");
                        if (confirmInput == "false" || confirmInput == "cancelled") return;
                    }

                    // Any non-empty error other than "File Exists" is reported, and selection mode
                    // is kept so the user can try again.
                    App.FileService.SaveTextDocument(filename, fileText.ToString(), out string err);
                    if (err.Length > 0 && err != "File Exists")
                    {
                        await App.Popup.Show(String.Empty, "Save Failed: " + err, null, null, "Ok");
                        return;
                    }

                    // Leaves selection mode, which also clears every selected row, only after a
                    // successful save.
                    _SetSelectionMode(false);
                });
            }, cancel);
        }

        private async Task _DoDelete(CancellationToken cancel)
        {
            App.Log(">>>>> Xamarin.ListViewModel._DoDelete() -> Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());

            // Counts selected rows in all groups, including collapsed ones, to drive both the
            // prompt and the delete loop.
            var count = 0;
            foreach (LocationGroup locationGroup in SavedLocations)
                foreach (SelectedListItem<Location> l in locationGroup)
                    if (l.IsSelected) count++;

            if (count == 0)
            {
                await App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok");
                return;
            }

            // The prompt wording depends on the count; for example, 3 gives "delete 3 selected
            // locations?".
            var confirmInput = await App.Popup.Show("Delete Item(s)", $"Are you sure you want to permanently " +
                    ((count == 1) ? " delete selected location?" : " delete " + count + " selected locations?"), "Ok", "Cancel");

            if (confirmInput == "false" || confirmInput == "cancelled") return;

            // Shown from the calling thread before the work moves to the thread pool.
            _ShowWaitIndicator("Please Wait...");


            // Run on thread pool to prevent blocking UI
            await Task.Run(() =>
            {
                App.Log(">>>>> Xamarin.ListViewModel._DoDelete() -> Running Async Task, Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());

                var deleteCount = count;
                var loopCount = 0;
                // Deletes each selected record with one DeleteLocation call. SavedLocations is not
                // modified during the loop, so enumerating it stays stable, and the list is
                // reloaded afterwards.
                foreach (LocationGroup locationGroup in SavedLocations)
                {
                    if (deleteCount > 0)
                    {
                        foreach (SelectedListItem<Location> l in locationGroup)
                        {
                            loopCount++;

                            if (l.IsSelected)
                            {
                                if (loopCount % 10 == 0)
                                {
                                    if (cancel.IsCancellationRequested)
                                    {
                                        // On cancel, the overlay is hidden without a reload and
                                        // the method returns. Records already deleted stay
                                        // deleted, the list still shows them, and selection mode
                                        // stays on.
                                        _EndWaitIndicator(false);
                                        if (cancel.IsCancellationRequested)
                                            return;
                                    }

                                    _SetWaitIndicatorText($"Completed {(int)Math.Floor((Convert.ToDouble(count - deleteCount) / Convert.ToDouble(count)) * 100)}%", Convert.ToString(count - deleteCount) + " of " + Convert.ToString(count));
                                }

                                App.Database.DeleteLocation(l.Item);

                                deleteCount--;

                                if (deleteCount == 0) break;
                            }
                        }
                    }
                }

                // Dispatch back to main thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Passing true makes the overlay helper reload the list from the database
                    // before hiding itself.
                    _EndWaitIndicator(true);
                    _SetSelectionMode(false);
                });
            }, cancel);

        }

        // Share Selected Items - text
        private async Task _DoShare(CancellationToken cancel)
        {
            // Builds a text or CSV attachment from the selected rows and hands it to the system
            // share sheet.
            App.Log(">>>>> Xamarin.ListViewModel._DoShare() -> Running Build CSV/Text Attachment " + ThreadState.IsOnMainThread().ToString());

            var count = 0;
            foreach (LocationGroup locationGroup in SavedLocations)
                foreach (SelectedListItem<Location> l in locationGroup)
                    if (l.IsSelected) count++;

            // Stops before any prompt if the action was already cancelled.
            if (cancel.IsCancellationRequested) return;

            if (_SavedLocations.Count == 0)
            {
                await App.Popup.Show("Send Item(s)", "No Saved Locations", null, null, "Ok");
                return;
            }

            if (count == 0)
            {
                await App.Popup.Show("Send Item(s)", "No Locations Selected", null, null, "Ok");
                return;
            }

            // The first button, "TEXT", returns "true". Any answer other than "true" or
            // "cancelled" picks CSV.
            var confirmResult = await App.Popup.Show("Select Format", Strings.SelectFileFormat, "TEXT", "CSV");

            if (confirmResult == "cancelled") return;

            if (cancel.IsCancellationRequested) return;

            // Run on thread pool to prevent blocking UI
            await Task.Run(() =>
            {
                // Checks the token again, since the format prompt may have waited on the user.
                if (cancel.IsCancellationRequested) return;

                _ShowWaitIndicator("Please Wait...");

                var fileText = new StringBuilder();
                string extension = "";

                // Only the CSV format gets a header line.
                if (confirmResult == "true")
                    extension = "txt";
                else
                {
                    extension = "csv";
                    fileText.AppendLine(Location.CSVHeader);
                }

                var doCount = count;
                var loopCount = 0;

                foreach (LocationGroup locationGroup in SavedLocations)
                {
                    if (doCount > 0)
                    {
                        foreach (SelectedListItem<Location> l in locationGroup)
                        {
                            loopCount++;

                            if (l.IsSelected)
                            {
                                if (loopCount % 10 == 0)
                                {
                                    if (cancel.IsCancellationRequested)
                                    {
                                        _EndWaitIndicator(false);
                                        return;
                                    }

                                    _SetWaitIndicatorText($"Completed {(int)Math.Floor((Convert.ToDouble(count - doCount) / Convert.ToDouble(count)) * 100)}%", Convert.ToString(count - doCount) + " of " + Convert.ToString(count));
                                }

                                // In text mode a newline goes before every body except the first,
                                // so three rows give body1, newline, body2, newline, body3, with
                                // no trailing newline. CSV mode ends every row with a newline.
                                if (confirmResult == "true")
                                {
                                    if (fileText.Length > 0)
                                        fileText.Append(Environment.NewLine);

                                    fileText.Append(l.Item.TextBody);
                                }
                                else
                                {
                                    fileText.AppendLine(l.Item.CSVValues);
                                }

                                doCount--;

                                if (doCount == 0) break;
                            }
                        }
                    }
                }

                // A final check catches a cancel that arrived after the last progress check.
                if (cancel.IsCancellationRequested)
                {
                    _EndWaitIndicator(false);
                    return;
                }

                _SetWaitIndicatorText("Completing...", "");

                // Invoke back on main thread to prevent blocking UI
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Always writes to the same cache file name for the chosen extension,
                    // replacing the previous shared file. The write happens on the main thread.
                    var path = System.IO.Path.Combine(App.FileService.Cache, $"TaxRates.{extension}");
                    System.IO.File.WriteAllText(path, fileText.ToString());

                    var request = new ShareFileRequest
                    {
                        Title = $"WA Sales Tax Rates",
                        File = new ShareFile(path)
                    };

                    // Opens the Xamarin.Essentials share sheet. The overlay is hidden and
                    // selection mode left only after this await returns.
                    await Share.RequestAsync(request);

                    _EndWaitIndicator(false);
                    _SetSelectionMode(false);
                });
            }, cancel);


        }

        #endregion

        #region Private Helpers
        /// <summary>
        /// The page's toolbar item list, which is edited directly to swap in and out the Cancel
        /// button.
        /// </summary>
        private IList<ToolbarItem> _Toolbar;
        /// <summary>
        /// Holds the first toolbar item removed when leaving selection mode, so it can be reused as
        /// the Cancel button when entering again.
        /// </summary>
        private ToolbarItem _SavedToolbarItem;
        private AbsoluteLayout _Wait;
        private Grid _PageContainer;
        private ListView _ListView;
        private Label _WaitLabel;
        private Label _WaitSublabel;
        /// <summary>
        /// The token source of the latest action. DoExecute and the permission callback replace it,
        /// and DoCancel cancels it.
        /// </summary>
        private CancellationTokenSource _Cancellation;

        // Manage Selection mode of ListView
        private void _SetSelectionMode(bool isSelectionMode)
        {
            // An empty toolbar means normal mode is already active, so a repeat call returns early
            // and does not clear selections.
            if (!isSelectionMode)
            {
                if (_Toolbar.Count == 0) return;

                // Keeps only the first item for reuse; Clear removes every item from the toolbar.
                _SavedToolbarItem = _Toolbar[0];
                _Toolbar.Clear();

                // Normal mode uses the read-only row and header cells.
                _ListView.ItemTemplate = new DataTemplate(typeof(ListItemCell));
                _ListView.GroupHeaderTemplate = new DataTemplate(typeof(FoldersHeaderCell));

                // Make sure all group items are unselected
                foreach (LocationGroup locationGroup in SavedLocations)
                {
                    locationGroup.IsSelected = false;

                    foreach (SelectedListItem<Location> l in locationGroup)
                        l.IsSelected = false;
                }

                foreach (LocationGroup locationGroup in ExpandedLocations)
                {
                    locationGroup.IsSelected = false;

                    foreach (SelectedListItem<Location> l in locationGroup)
                        l.IsSelected = false;
                }

                _LastCommand = "";

                Title = "Saved Locations";
                ButtonExecuteText = "Go";

                IsSelectionMode = false;
            }
            else
            {
                // A Cancel item is added only when the toolbar is empty. A saved item is reused
                // with its Command set to CancelCommand and its Text unchanged; otherwise a new
                // item labelled "Cancel" is created.
                if (_Toolbar.Count == 0)
                {
                    // Add a new toolbar for cancel button
                    if (_SavedToolbarItem != null)
                    {
                        _SavedToolbarItem.Command = CancelCommand;
                        _Toolbar.Add(_SavedToolbarItem);
                    }
                    else
                    {
                        var newItem = new ToolbarItem();

                        newItem.Text = "Cancel";
                        newItem.Command = CancelCommand;
                        _Toolbar.Add(newItem);
                    }
                }

                // Selection mode uses the editable row and header cells.
                _ListView.ItemTemplate = new DataTemplate(typeof(ListItemCellEdit));
                _ListView.GroupHeaderTemplate = new DataTemplate(typeof(FoldersHeaderCellEdit));

                // Title and button text follow the pending action. With no pending action, as when
                // DoSelectAll enters this mode, they keep their previous values.
                if (_LastCommand == "DoDelete")
                {
                    Title = "Delete Item(s)";
                    ButtonExecuteText = "Delete";
                }
                else if (_LastCommand == "DoShare")
                {
                    Title = "Send Item(s)";
                    ButtonExecuteText = "Share";
                }
                else if (_LastCommand == "DoExport")
                {
                    Title = "Export CSV";
                    ButtonExecuteText = "Export";
                }

                IsSelectionMode = true;
            }

            // Recomputed from the groups rather than the database, so it reflects the list as last
            // loaded.
            IsEmpty = (SavedLocations == null || SavedLocations.Count() == 0);

            // Selection was changed or reset above, so the computed selection properties are
            // refreshed.
            OnPropertyChanged("SelectIcon");
            OnPropertyChanged("SelectBtnText");
        }

        private void _ShowWaitIndicator(string label)
        {
            App.Log(">>>>> Xamarin.ListViewModel._StartWait() -> Label: " + label + ", Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());

            // Keeps the token source of the running action (DoExecute's, or the permission
            // callback's), so a DoCancel after this point reaches the loop that watches it.
            _Cancellation = _Cancellation ?? new CancellationTokenSource();

            // Invoke back on main thread to prevent blocking UI
            Device.BeginInvokeOnMainThread(() =>
            {
                // RaiseChild brings the overlay to the front of the grid's children so it covers
                // the list; opacity 1 makes it visible.
                _WaitLabel.Text = label;
                _Wait.Opacity = 1;
                _PageContainer.RaiseChild(_Wait);
                _PageContainer.ForceLayout();
            });
        }

        /// <summary>
        /// Can be called from any thread, because the label update is queued to the main thread.
        /// </summary>
        private void _SetWaitIndicatorText(string label, string subLabel)
        {
            App.Log(">>>>> Xamarin.ListViewModel._SetWaitText() -> Label: " + label + ", SubLabel: " + subLabel);

            // Invoke back on main thread to prevent blocking UI
            Device.BeginInvokeOnMainThread(() =>
            {
                _WaitLabel.Text = label;
                _WaitSublabel.Text = subLabel;
            });
        }

        private void _EndWaitIndicator(bool doRefreshList)
        {
            App.Log(">>>>> Xamarin.ListViewModel._EndWait() -> Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());

            // Invoke back on main thread to prevent blocking UI
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reloading happens in the same queued action, just before the overlay is hidden.
                if (doRefreshList)
                    RefreshItems();

                _Wait.Opacity = 0;
                // LowerChild moves the overlay to the back of the grid's child order, and opacity
                // 0 makes it invisible.
                _PageContainer.LowerChild(_Wait);
                _Wait.ForceLayout();
                _PageContainer.ForceLayout();
            });
        }
        #endregion
    }
}
