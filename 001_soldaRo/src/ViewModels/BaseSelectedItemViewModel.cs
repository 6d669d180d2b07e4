/*
 * Base for list items that carry a selection flag and raise INotifyPropertyChanged themselves.
 * Subclasses raise notifications through SendPropertyChanged or through FirePropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace soldaRo.ViewModels
{
    public abstract class BaseSelectedItemViewModel : INotifyPropertyChanged
    {
        private bool _isSelect;

        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                if (_isSelect == value)
                {
                    return;
                }
                _isSelect = value;
                SendPropertyChanged(nameof(IsSelect));
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(IsSelect)));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void SendPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called with no argument, CallerMemberName supplies the calling member's name, so inside
        /// a property setter it names that property.
        /// </summary>
        protected void FirePropertyChanged([CallerMemberName] string name = "") => SendPropertyChanged(name);
    }
}
