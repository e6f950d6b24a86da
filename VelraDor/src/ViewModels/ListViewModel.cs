/*
 * Drives the saved-locations page by loading locations from App.Database into selectable items,
 * switching the page between a normal list and a selection mode, and deleting or sharing the
 * selected items. Share and Delete only record the chosen action in _LastCommand and enter
 * selection mode. ExecuteCommand later dispatches on that string to _DoShare or _DoDelete. Those
 * run their loops inside Task.Run, report progress on a wait overlay and check the
 * CancellationTokenSource that Cancel fires. The page passes in its grid, list, toolbar and
 * overlay controls, and worker code posts its changes to them through
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using VelraDor.Data;
using VelraDor.Models;
using VelraDor.Views;
using VelraDor.Pages;
using VelraDor.Interfaces;

using Xamarin.Forms;
using Xamarin.Essentials;

using Location = VelraDor.Data.Location;

namespace VelraDor.ViewModels
{
    public class ListViewModel : ViewModel
    {
         /// <summary>
         /// Holds the wrapped records with their selection flag and row colors; RefreshItems
         /// replaces the whole collection rather than editing it.
         /// </summary>
         private ObservableCollection<SelectedListItem<Location>> _SavedLocations;
         private ListView _ListView = null;
         private bool _IsNotSelectionMode = true;
         private bool _IsSelectionMode = false;
         /// <summary>
         /// Holds the page's toolbar items: empty in normal mode, and a single Cancel item in
         /// selection mode.
         /// </summary>
         private IList<ToolbarItem> _Toolbar;
         /// <summary>
         /// Keeps the item taken off the toolbar when selection mode ends, so the same instance can
         /// be put back with CancelCommand when it starts again.
         /// </summary>
         private ToolbarItem _SavedToolbarItem = null;
         private AbsoluteLayout _Wait = null;
         private Grid _PageContainer = null;
         private Label _WaitLabel = null;
         private Label _WaitSublabel = null;
         /// <summary>
         /// Holds the action chosen by Share or Delete, as "DoShare" or "DoDelete"; an empty string
         /// means none, and leaving selection mode resets it.
         /// </summary>
         private string _LastCommand = "";
         /// <summary>
         /// Holds the action DoExecute is running, or an empty string when idle; comparing it with
         /// _LastCommand blocks a second run of the same action.
         /// </summary>
         private string _LastCommandBusy = "";
         private string _ButtonExecuteText = "";
         private bool _IsEmpty = true;
         readonly ISharing _SharingService = DependencyService.Get<ISharing>();
         /// <summary>
         /// Created anew by each DoExecute and fired by DoCancel; it stays null until the first
         /// execute.
         /// </summary>
         private CancellationTokenSource _Cancellation = null;

        public ObservableCollection<SelectedListItem<Location>> SavedLocations 
        { 
            get { return _SavedLocations; } 
            set { SetProperty(ref _SavedLocations, value, "SavedLocations"); } 
        }

        public bool IsEmpty
        {
            get { return _IsEmpty; }
            set { SetProperty(ref _IsEmpty, value, nameof(IsEmpty)); }
        }

        /// <summary>
        /// Setting this also sets IsNotSelectionMode to the opposite value, so views can bind to
        /// either flag.
        /// </summary>
        public bool IsSelectionMode 
        { 
            get { return _IsSelectionMode; } 
            set { 
                SetProperty(ref _IsSelectionMode, value, "IsSelectionMode");
                IsNotSelectionMode = !_IsSelectionMode;
                } 
        }

        public bool IsNotSelectionMode
        {
            get { return _IsNotSelectionMode; }
            set { SetProperty(ref _IsNotSelectionMode, value, "IsNotSelectionMode"); }
        }

        public string ButtonExecuteText
        {
            get { return _ButtonExecuteText; }
            set { SetProperty(ref _ButtonExecuteText, value, "ButtonExecuteText"); }
        }

        public Command SelectAllCommand { get; private set; }
        public Command ClearAllCommand { get; private set; }
        public Command ExecuteCommand { get; private set; }
        public Command ShareCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command EditCommand { get; private set; }
        public Command SelectCommand { get; private set; }
        public Command CancelCommand { get; private set; }

      /// <summary>
      /// RefreshItems must run before _SetSelectionMode(false), because that call loops over
      /// SavedLocations. When the toolbar already holds an item, that call also moves it into
      /// _SavedToolbarItem for later reuse as Cancel.
      /// </summary>
      public ListViewModel(Grid page, ListView listView, IList<ToolbarItem> toolbar,
         AbsoluteLayout waitContainer, Label waitLabel, Label waitSublabel)
      {
           _ListView = listView;
           _Toolbar = toolbar;
           _Wait = waitContainer;
           _WaitLabel = waitLabel;
           _WaitSublabel = waitSublabel;
           _PageContainer = page;

           CancelCommand = new Command(DoCancel);
           SelectAllCommand = new Command(DoSelectAll);
           ClearAllCommand = new Command(DoClearAll);
           ExecuteCommand = new Command(DoExecute);
           ShareCommand = new Command(DoShare);
           DeleteCommand = new Command(DoDelete);            

           RefreshItems();
           _SetSelectionMode(false);
      }

      public void RefreshItems()
      {
         IEnumerable<Location> locations = App.Database.GetLocations();
         // Share and Delete check this flag before they enter selection mode.
         IsEmpty = locations == null || locations.Count() == 0;

         SavedLocations = new ObservableCollection<SelectedListItem<Location>>();
         foreach (Location rec in locations)
         {
            rec.RecordSource = Location.LocationRecordSource.List;
            rec.RecordState = Location.LocationRecordState.Saved;
            SelectedListItem<Location> newItem = new SelectedListItem<Location>()
              { Item = rec, IsSelected = false };
            // Rows with a current rate get a white background and a blue date; other rows use the
            // expired row color and ExpiredColor for both date and field text.
            if (rec.IsCurrentRate())
            {
               newItem.CellBackgroundColor = Styling.White;
               newItem.DateComponentTextColor = Styling.Blue;
               newItem.FieldComponentTextColor = Styling.DarkText;
            }
            else
            {
               newItem.CellBackgroundColor = Styling.ExpiredRowColor;
               newItem.DateComponentTextColor = Styling.ExpiredColor;
               newItem.FieldComponentTextColor = Styling.ExpiredColor;
            }
            SavedLocations.Add(newItem);
         }
         // A new collection object is built on every call, so ItemsSource must be assigned again
         // for the list to show it.
         _ListView.ItemsSource = SavedLocations;
         _PageContainer.ForceLayout();
      }

      public void DoCancel()
      {
          // The null check covers a cancel made before any DoExecute has run.
          _Cancellation?.Cancel();
        _SetSelectionMode(false);
      }

      public void DoSelectAll()
      {
        // In normal mode the first tap only enters selection mode, and a second tap selects every
        // item. _LastCommand is left unchanged, so when it is empty the title and button text do
        // not change.
        if (!IsSelectionMode)
        {
          _SetSelectionMode(true);
          return;
        }
      
        foreach (var item in SavedLocations)
        {
          item.IsSelected = true;
        }
      }

      public void DoClearAll()
      {
        foreach (var item in SavedLocations)
        {
          item.IsSelected = false;
        }
      }
      
      public void DoShare()
      {
        // Here IsEmpty means there are no saved locations at all; whether any are selected is
        // checked later in _DoShare.
        if (IsEmpty)
           {
            App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok"); 
            return;
        }
        // A repeat tap of the same action does nothing. Switching from Delete to Share updates
        // _LastCommand and re-enters selection mode, which retitles the page and the button.
        if (_LastCommand == "DoShare") 
          return;
        _LastCommand = "DoShare";
        _SetSelectionMode(true);
      }

      public void DoDelete()
      {
        if (IsEmpty)
        {
          App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok"); 
          return; 
        }
        if (_LastCommand == "DoDelete") 
          return;  
        _LastCommand = "DoDelete";
        _SetSelectionMode(true);
      }
      
      public async void DoExecute()
      {
         // The fields are equal when this action is already running or when nothing was chosen
         // (both empty). Example: after Delete, _LastCommand is "DoDelete" and busy is empty, so
         // it runs; a second tap during the run finds both "DoDelete" and returns.
         if (_LastCommand == _LastCommandBusy)
            return;
         _LastCommandBusy = _LastCommand;
         _Cancellation = new CancellationTokenSource();
         // Task.Run throws OperationCanceledException at the await when its token is cancelled
         // before the task starts; the exception is swallowed so that _LastCommandBusy is still
         // reset afterwards.
         try
         {
            if (_LastCommand == "DoShare")
               await _DoShare(_Cancellation.Token);
            else if (_LastCommand == "DoDelete")
               await _DoDelete(_Cancellation.Token);
         }
         catch (OperationCanceledException)
         {

         }
         _LastCommandBusy = "";
      }

      private async Task _DoDelete(CancellationToken cancel)
      {
         App.Log(">>>>> Xamarin.ListViewModel._DoDelete() -> Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());
         // The selection count taken here words the confirmation and scales the progress text.
         int count = 0;
         foreach (var item in SavedLocations)
            if (item.IsSelected)
               count++;
         if (count == 0)
         {
            await App.Popup.Show(String.Empty, "No Locations Selected", null, null, "Ok"); 
            return;
         }

         string choice = await App.Popup.Show("Delete Item(s)", "Are you sure you want to permanently " +
           (count == 1 ? " delete selected location?" : " delete " + count.ToString() + " selected locations?"),
            "Ok", "Cancel");
         // Only the replies "false" and "cancelled" stop the delete; any other reply goes ahead.
         if (choice == "false" || choice == "cancelled")
            return;

         _ShowWaitIndicator("Please Wait...");
         await Task.Run(() =>
         {
            App.Log(">>>>> Xamarin.ListViewModel._DoDelete() -> Running Async Task, Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());
            // x counts the selected rows still to delete, so count - x is the number done.
            int x = count;
            // Records are removed from the database only; SavedLocations keeps them until
            // RefreshItems reloads it.
            for (int i = SavedLocations.Count - 1; i > -1; i--)
            {
               if (SavedLocations[i].IsSelected)
               {
                  // Progress and the cancel check happen only at a selected row whose index is a
                  // multiple of 10. Example: with count 4 and one row deleted, this shows floor(1
                  // / 4 * 100) = 25% and "1 of 4". If the only selected rows are at indices 3 and
                  // 7, neither step ever happens.
                  if (i % 10 == 0)
                  {
                     if (cancel.IsCancellationRequested)
                     {
                        // Rows deleted so far stay deleted, and the list is not reloaded.
                        _EndWaitIndicator(false);
                        return;
                     }
                     _SetWaitIndicatorText("Completed " + 
                        ((int)Math.Floor(Convert.ToDouble(count - x) / Convert.ToDouble(count) * 100.0)).ToString() + "%", 
                        Convert.ToString(count - x) + " of " + Convert.ToString(count));
                  }
                  App.Database.DeleteLocation(SavedLocations[i].Item);
                  x -= 1;
               }
            }
            // The overlay is hidden with a reload from the database, and selection mode ends, both
            // on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
               this._EndWaitIndicator(true);
               this._SetSelectionMode(false);
            });
         }, cancel);
      }

       private async Task _DoShare(CancellationToken cancel)
        {
         App.Log(">>>>> Xamarin.ListViewModel._DoShare() -> Running Build CSV/Text Attachment " + ThreadState.IsOnMainThread().ToString());
         int count = 0;
         foreach (var item in _SavedLocations)
            if (item.IsSelected)
               count++;

         if (cancel.IsCancellationRequested)
         { 
            return; 
         }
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

          // A reply of "true" is taken as TEXT, "cancelled" aborts, and any other reply is taken
          // as CSV.
          string choice = await App.Popup.Show("Select Format", Strings.SelectFileFormat, "TEXT", "CSV");
          if (choice == "cancelled")
             return;

         if (cancel.IsCancellationRequested)
         { 
            return; 
         }

         await Task.Run(() =>
            {
              if (cancel.IsCancellationRequested)
              { 
                 return; 
              }

              // This is called from the worker thread; it posts its UI changes to the main thread.
              _ShowWaitIndicator("Please Wait...");
              StringBuilder fileText = new StringBuilder();
              string extension = "";
            
              //init text file
              if (choice == "true")
                 extension = "txt";
              else //init csv file
              {
                 // CSV output starts with the header line; text output has no header.
                 extension = "csv";
                 fileText.AppendLine(Location.CSVHeader);
              }
              int x = count;
              
              for (int i = 0; i < SavedLocations.Count; i++)
              {
                 if (SavedLocations[i].IsSelected)
                 {
                    // As in _DoDelete, progress and the cancel check run only at a selected row
                    // whose index is a multiple of 10.
                    if (i % 10 == 0)
                    {
                       if (cancel.IsCancellationRequested)
                       {  
                          this._EndWaitIndicator(false);
                          return; 
                       }
                       _SetWaitIndicatorText("Completed " + 
                          ((int)Math.Floor(Convert.ToDouble(count - x) / Convert.ToDouble(count) * 100.0)).ToString() + "%",
                          Convert.ToString(count - x) + " of " + Convert.ToString(count));
                    }
                    if (choice == "true") 
                    {
                       // Text bodies are joined by new lines with none after the last one, while
                       // each CSV row ends with a line break.
                       if (fileText.Length > 0) 
                          fileText.Append(Environment.NewLine);
                       fileText.Append(SavedLocations[i].Item.TextBody);
                    }
                    else 
                       fileText.AppendLine(SavedLocations[i].Item.CSVValues);  
                    x--;
                 }
              }
              
              if (cancel.IsCancellationRequested)
              { 
                 this._EndWaitIndicator(false);
                 return; 
              }
              _SetWaitIndicatorText("Completing...", "");
              // BeginInvokeOnMainThread returns at once, so the task, and DoExecute with it,
              // finishes before the share sheet closes.
              Device.BeginInvokeOnMainThread(async () =>
                 {
                    // The file goes to the app cache as TaxRates.txt or TaxRates.csv, so each
                    // export overwrites the previous one of the same format.
                    string fileName = Path.Combine(App.FileService.Cache, "TaxRates." + extension);
                    File.WriteAllText(fileName, fileText.ToString());

                    await Share.RequestAsync(new ShareFileRequest 
                       {   
                           Title = "WA Sales Tax Rates",
                           File = new ShareFile(fileName)
                        });
                    // No reload is done because sharing changes no records; leaving selection mode
                    // then clears the selection.
                    this._EndWaitIndicator(false);
                    _SetSelectionMode(false);
                 });     
            }, cancel);
        }

      private void _SetSelectionMode(bool isSelectionMode)
      {
         if (!isSelectionMode)
         {
            // When the toolbar is already empty, nothing is reset, not even IsEmpty.
            if (_Toolbar.Count == 0)
               return;
            _SavedToolbarItem = _Toolbar[0];
            _Toolbar.Clear();
            // Normal mode uses ListItemCell as the row template and selection mode uses
            // ListItemCellEdit.
            _ListView.ItemTemplate = new DataTemplate(typeof(ListItemCell));
            foreach (var item in SavedLocations)
               item.IsSelected = false;
            _LastCommand = "";
            Title = "Saved Locations";
            ButtonExecuteText = "Go";
            IsSelectionMode = false;
         }
         else
         {
            // Cancel is added only to an empty toolbar, so repeated calls do not stack items.
            if (_Toolbar.Count == 0)
            {
               if (_SavedToolbarItem != null)
               {
                  _SavedToolbarItem.Command = CancelCommand;
                  _Toolbar.Add(_SavedToolbarItem);
               }
               else
                  _Toolbar.Add(new ToolbarItem { Text = "Cancel", Command = CancelCommand });
            }
            _ListView.ItemTemplate = new DataTemplate(typeof(ListItemCellEdit));
            // The title and button text follow _LastCommand; for any other value they keep their
            // previous text.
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
            else if (_LastCommand == "DoExportCSV")
            {
               Title = "Export CSV";
               ButtonExecuteText = "Export";
            }
            IsSelectionMode = true;
         }
         IsEmpty = SavedLocations == null || SavedLocations.Count() == 0;
      }

      private void _ShowWaitIndicator(string label)
      {
         App.Log(">>>>> Xamarin.ListViewModel._StartWait() -> Label: " + label + 
            ", Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());
         // The wait overlay keeps the token source of the running action, so DoCancel reaches
         // the loop that watches it.
         _Cancellation = _Cancellation ?? new CancellationTokenSource();
         // Shows the overlay by making it opaque and raising it above the other children of the
         // page grid.
         Device.BeginInvokeOnMainThread(() =>
         {
            _WaitLabel.Text = label;
            _Wait.Opacity = 1.0;
            _PageContainer.RaiseChild(_Wait);
            _PageContainer.ForceLayout();
         });
      }

      private void _SetWaitIndicatorText(string label, string subLabel)
      {
         App.Log(">>>>> Xamarin.ListViewModel._SetWaitText() -> Label: " + label + ", SubLabel: " + subLabel);
         // Posts to the main thread so the worker loops can call this method.
         Device.BeginInvokeOnMainThread(() =>
         {
            _WaitLabel.Text = label;
            _WaitSublabel.Text = subLabel;
         });
      }
      
      private void _EndWaitIndicator(bool doRefreshList)
      {
         App.Log(">>>>> Xamarin.ListViewModel._EndWait() -> Is On Main Thread: " + ThreadState.IsOnMainThread().ToString());
         Device.BeginInvokeOnMainThread(() =>
         {
            // RefreshItems runs here, on the main thread, because it replaces the list's
            // ItemsSource.
            if(doRefreshList)
               RefreshItems();
            _Wait.Opacity=0;
            // Lowering the overlay beneath its siblings stops it from covering the list.
            _PageContainer.LowerChild(_Wait);
            _Wait.ForceLayout();
            _PageContainer.ForceLayout();
         });
      }

   }
}
