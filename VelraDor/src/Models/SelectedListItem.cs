/*
 * Wraps a list item with a selection flag and three display colours for data binding. Each setter
 * stores the value and raises PropertyChanged with that property's name only when the new value
 * differs, so assigning an equal value notifies nothing. Item raises no notification when
 * reassigned.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace VelraDor.Models {
    public class SelectedListItem<T> : INotifyPropertyChanged {
        /// <summary>
        /// Starts with an empty delegate so the setters can invoke the event without checking for
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public T Item { get; set; }

        private bool _IsSelected;
        public bool IsSelected {
            get { return _IsSelected; }
            set {
                if (_IsSelected != value) {
                    _IsSelected = value;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        /// <summary>
        /// The colours default to a white background, blue date text and dark field text until a
        /// caller or binding changes them.
        /// </summary>
        private Color _CellBackgroundColor = Styling.White;
        public Color CellBackgroundColor {
            get { return _CellBackgroundColor; }
            set {
                if (_CellBackgroundColor != value) {
                    _CellBackgroundColor = value;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(CellBackgroundColor)));
                }
            }
        }
        private Color _DateComponentTextColor = Styling.Blue;
        public Color DateComponentTextColor {
            get { return _DateComponentTextColor; }
            set {
                if (_DateComponentTextColor != value) {
                    _DateComponentTextColor = value;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(DateComponentTextColor)));
                }
            }
        }
        private Color _FieldComponentTextColor = Styling.DarkText;
        public Color FieldComponentTextColor {
            get { return _FieldComponentTextColor; }
            set {
                if (_FieldComponentTextColor != value) {
                    _FieldComponentTextColor = value;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(FieldComponentTextColor)));
                }
            }
        }
    }
}
