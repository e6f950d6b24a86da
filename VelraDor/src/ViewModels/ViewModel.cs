/*
 * Base class for the view models: holds a title, subtitle, icon and load-more flag, and raises
 * PropertyChanged through SetProperty so bound views update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using VelraDor.Data;
using Xamarin.Forms;

namespace VelraDor.ViewModels
{
    public class ViewModel : INotifyPropertyChanged
    {
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value, "Title"); }
         }
        public string Subtitle
        {
            get { return _Subtitle; }
            set { SetProperty(ref _Subtitle, value, "Subtitle"); }
        }
        public string Icon
        {
            get { return _Icon; }
            set { SetProperty(ref _Icon, value, "Icon"); }
         }

        public bool CanLoadMore
        {
            get { return _CanLoadMore; }
            set { SetProperty(ref _CanLoadMore, value, "CanLoadMore"); }
         }
      
        private string _Subtitle = String.Empty;
        private string _Title = String.Empty;
        private bool _CanLoadMore = true;
        private string _Icon;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when EqualityComparer&lt;T&gt;.Default finds the new
        /// value equal to the stored one, so repeated sets such as IsSelectionMode = false do not
        /// notify again. Otherwise it stores the value, runs onChanged, then raises
        /// PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
