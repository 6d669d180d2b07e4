/*
 * Shared base for view models: state flags raise change notifications and then call a hook where
 * subclasses can re-evaluate their commands, and built-in commands toggle the flyout menu or go
 * back through NavigationService. Each setter returns early on an equal value, so repeats raise no
 * event and no command check. Normal and modal back share one guard flag, so only the first back
 * request on an instance navigates and invokes BackClickNotification.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using soldaRo.Services;
using PropertyChanged;

namespace soldaRo
{
    [AddINotifyPropertyChangedInterface]
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        bool _isLoading, _isEmpty, _isBusy, _isLoadingError;
        string _errorMessage;

        public virtual string Title { get; set; }

        public Action BackClickNotification { get; set; }
        /// <summary>
        /// Defaults to allowing back; BackView consults it, but BackModalCommand does not.
        /// </summary>
        public Func<bool> CheckCanBackNavigation { get; set; } = () => true;

        public ICommand OpenMenuCommand { get; set; }
        public ICommand OpenSiteCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand BackModalCommand { get; set; }

        public bool IsEmpty
        { 
            get => _isEmpty; 
            set
            {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                FirePropertyChanged();
                // Runs after the notification, so overrides already see the new value.
                CheckExecuteCommands();
            }
        }

        public bool IsLoading
        { 
            get => _isLoading; 
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                FirePropertyChanged();
                CheckExecuteCommands();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                FirePropertyChanged();
                CheckExecuteCommands();
            }
        }

        public bool IsLoadingError
        {
            get => _isLoadingError;
            set
            {
                if (_isLoadingError == value)
                    return;

                _isLoadingError = value;
                FirePropertyChanged();
                CheckExecuteCommands();
            }
        }

        public string ErrorMessage
        { 
            get => _errorMessage; 
            set
            {
                if (_errorMessage == value)
                    return;

                _errorMessage = value;
                FirePropertyChanged();
                CheckExecuteCommands();
            }
        }

        /// <summary>
        /// Always the assembly defining App, whatever subclass is in use.
        /// </summary>
        public Assembly SvgImageAssembly => typeof(App).GetTypeInfo().Assembly;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by either back path and never cleared in this class, so later back requests on the
        /// same instance are ignored.
        /// </summary>
        bool _isBackFire;

        public BaseViewModel()
        {
            OpenMenuCommand = new Command(ShowHideOpenMenu);
            BackCommand = new Command(BackView);
            BackModalCommand = new Command(async () => 
            {
                // The flag is set before the await, so a second tap while the modal closes does
                // nothing; the notification waits until BackModalAsync completes.
                if (_isBackFire) return;
                _isBackFire = true;
                await NavigationService.Instance.BackModalAsync();
                BackClickNotification?.Invoke();
            });
        }

        public void FirePropertyChanged([CallerMemberName] string name = "")
        {
            // A null or empty name raises nothing, e.g. SendPropertyChanged("") is silently
            // dropped.
            if (string.IsNullOrEmpty(name))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void SendPropertyChanged(string name) => FirePropertyChanged(name);

        public void OnPropertyChanged([CallerMemberName] string name = null) => FirePropertyChanged(name);

        public void ShowHideOpenMenu()
        {
            // A no-op unless the main page is a FlyoutPage.
            if (!(Xamarin.Forms.Application.Current.MainPage is FlyoutPage mPage))
                return;

            mPage.IsPresented = !mPage.IsPresented;
        }

        public void BackView()
        {
            // The veto is checked first, so a refused attempt leaves the flag unset and a later
            // attempt can still go back.
            if(CheckCanBackNavigation.Invoke() && !_isBackFire)
            {
                _isBackFire = true;

                NavigationService.Instance.Back();

                BackClickNotification?.Invoke();
            }
        }

        /// <summary>
        /// Called by every state setter above; the base does nothing.
        /// </summary>
        protected virtual void CheckExecuteCommands()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
