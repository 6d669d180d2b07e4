/*
 * Base page that stores an optional back-button callback and copies it onto a BaseViewModel
 * binding context, so page and view model hold the same action.
 */
using System; 
using Xamarin.Forms; 
 
namespace soldaRo.Views 
{
    public abstract class HasBackNotificationPage : ContentPage 
    { 
        private Action _backNotification; 
        public Action BackNotification { 
            get => _backNotification; 
            set { 
                if(Equals(_backNotification, value)) return; 
                _backNotification = value; 
                OnPropertyChanged(nameof(BackNotification)); 
                // Copied only if the view model is already bound when assigned; a later
                // BindingContext does not receive it.
                if(BindingContext is BaseViewModel viewModel) { 
                    viewModel.BackClickNotification = value;
                } 
            }
        } 	 
	    protected override bool OnBackButtonPressed() { 
            BackNotification?.Invoke(); 
            // The callback runs first, but base decides the result, so it cannot cancel back
            // navigation.
            return base.OnBackButtonPressed(); 
        }
    } 
}
