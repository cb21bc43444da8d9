/*
 * Bindable item for one port checkbox, where each notifying setter raises PropertyChanged so WPF
 * bindings refresh. IsChecked is nullable, which allows an indeterminate third state. PortId is
 * the only property that sends no notification, so bindings will not see later changes to it.
 */
using System.ComponentModel;
using System.Windows;

namespace JalbeNex
{
    public class PortCheckBoxItem : INotifyPropertyChanged
    {
        private string _content;
        private bool? _isChecked;
        private bool _isEnabled = true;
        private Visibility _visibility = Visibility.Visible;
        public string Content
        {
            get => _content;
            set
            {
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                // A disabled item ignores every write, including writes from code, so set
                // IsEnabled to true before changing the check state; equal values are skipped to
                // avoid redundant notifications.
                if (!IsEnabled) return;
                if (_isChecked == value) return;

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public int PortId { get; set; }

        public Visibility Visibility 
        {
            get => _visibility;
            set
            {
                _visibility = value;
                OnPropertyChanged(nameof(Visibility));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when no argument is given, although every caller here
        /// passes nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
