/*
 * Holds one button's settings (an id, a name and three integer selections) and raises
 * PropertyChanged on each assignment so that bound views can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeNex
{
    public class Btn1_5Data : INotifyPropertyChanged
    {
        private int _btnId;
        private string _btnName;
        private int _selectedAudioOutput;
        private int _selectedButtonType;
        private int _selectedSirenTone;

        /// <summary>
        /// Each setter stores the value and raises the event even when it equals the old one, so
        /// assigning the same value again still notifies listeners.
        /// </summary>
        public int BtnId { get => _btnId; set { _btnId = value; OnPropertyChanged(nameof(BtnId)); } }
        public string BtnName { get => _btnName; set { _btnName = value; OnPropertyChanged(nameof(BtnName)); } }
        public int SelectedAudioOutput { get => _selectedAudioOutput; set { _selectedAudioOutput = value; OnPropertyChanged(nameof(SelectedAudioOutput)); } }
        public int SelectedButtonType { get => _selectedButtonType; set { _selectedButtonType = value; OnPropertyChanged(nameof(SelectedButtonType)); } }
        public int SelectedSirenTone { get => _selectedSirenTone; set { _selectedSirenTone = value; OnPropertyChanged(nameof(SelectedSirenTone)); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters pass their names through nameof, so the empty default is never used; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
