/*
 * A named item with a selected flag. It raises PropertyChanged on every assignment, even when the
 * value is unchanged, so bindings always refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GarleRex.WPF.Annotations;

namespace GarleRex.WPF.Modules
{
    public class SelectableObject : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _name;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // The name is passed explicitly, and CallerMemberName would supply the same name
                // if it were left out.
                OnPropertyChanged("IsSelected");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
