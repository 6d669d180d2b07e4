/*
 * Minimal INotifyPropertyChanged base: FirePropertyChanged defaults to the caller's member name
 * and ignores empty names, and SendPropertyChanged passes explicit names to it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace soldaRo.ViewModels
{
    public abstract class LightBaseViewModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void FirePropertyChanged([CallerMemberName] string name = "")
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void SendPropertyChanged(string name) => FirePropertyChanged(name);
    }
}
