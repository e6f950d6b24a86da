/*
 * Holds a titled, observable list of selectable Location items that can be expanded, collapsed and
 * selected as a group. Expanded and IsSelected raise change notices through the collection's own
 * OnPropertyChanged. An Expanded change also announces StateIcon, whose image name follows the
 * expanded state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VelraDor.Data
{
    public class LocationGroup : ObservableCollection<Models.SelectedListItem<Location>>, INotifyPropertyChanged
    {
        public string Title { get; set; }

        private bool _expanded;
        public bool Expanded
        {
            get => _expanded;
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                    OnPropertyChanged(new PropertyChangedEventArgs("StateIcon"));
                }
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public string StateIcon
        {
            get
            {
                // Shows the collapse image while expanded and the expand image while collapsed.
                return Expanded ? "outline_expand_less_black.png" : "outline_expand_more_black.png";
            }
        }

        /// <summary>
        /// Groups start expanded by default; passing false leaves the field at its default value,
        /// so no notice is raised.
        /// </summary>
        public LocationGroup(string title, bool expanded = true)
        {
            Title = title;
            Expanded = expanded;
        }
    }
}
