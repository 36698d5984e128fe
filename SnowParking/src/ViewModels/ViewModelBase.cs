/*
 * Gives every view model property change notification, simple dialogs and lifecycle hooks. Setters
 * call SetProperty, which stores a new value and raises PropertyChanged only when it differs from
 * the old one. OnPropertyChanged can also be called on its own for derived properties. Alerts,
 * confirms and toasts go through the UserDialogs instance, and OnAppearing and OnDisappearing are
 * empty virtual methods for subclasses to override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SnowParking.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region Constructors
        public ViewModelBase()
        {
        }
        #endregion

        #region Alert Methods
        public async Task DisplayAlert(string title, string message, string okButtonText)
        {
            var config = new AlertConfig
            {
                Title = title,
                Message = message,
                OkText = okButtonText
            };

            await UserDialogs.Instance.AlertAsync(message, title, okButtonText);
        }

        /// <summary>
        /// Returns true when the OK button is chosen. The optional action gets the same answer
        /// after the dialog closes.
        /// </summary>
        public async Task<bool> DisplayConfirm(string title, string message, string okButtonText, Action<bool> action = null, string cancelButtonText = "")
        {
            var config = new ConfirmConfig
            {
                Title = title,
                Message = message,
                OkText = okButtonText,
                CancelText = cancelButtonText
            };

            // The awaitable confirm refuses a config with OnAction set, so the callback is given
            // the answer here.
            var result = await UserDialogs.Instance.ConfirmAsync(config);
            action?.Invoke(result);
            return result;
        }

        public void DisplayToastMessage(string message, int durationInMS = 3500)
        {
            // BrandDarkBlue must exist in the application resources as a Xamarin.Forms Color;
            // otherwise the lookup or the cast throws.
            var config = new ToastConfig(message)
            {
                Duration = TimeSpan.FromMilliseconds(durationInMS),
                BackgroundColor = (Xamarin.Forms.Color)Application.Current.Resources["BrandDarkBlue"],
                MessageTextColor = System.Drawing.Color.White,
                Position = ToastPosition.Bottom
            };

            UserDialogs.Instance.Toast(config);
        }
        #endregion

        #region Commands
        /// <summary>
        /// ViewBase runs these when its view appears or disappears. Only subclasses can assign
        /// them, through the protected setters.
        /// </summary>
        public Command OnAppearingCommand { get; protected set; }
        public Command OnDisappearingCommand { get; protected set; }

        protected virtual void OnAppearing(object commandParameter)
        {
        }

        protected virtual void OnDisappearing(object commandParameter)
        {
        }
        #endregion

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDisposable
        public virtual void Dispose()
        {
            // Clear anyone listening.
            PropertyChanged = (sender, e) => { };
        }
        #endregion

        #region Internal Methods
        public T GetPropertyValue<T>(string name)
        {
            // Finds the property by name through reflection. An unknown name makes GetProperty
            // return null and GetValue throw, and a mismatched T fails the cast.
            return (T)this.GetType().GetProperty(name).GetValue(this);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so setters pass only
        /// the field and the value.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Compares with object.Equals, so an equal value, including null replaced by null,
            // returns false and sends no notice.
            if (Equals(backingStore, value))
                return false;

            backingStore = value;

            // onChanged runs after the field is stored but before listeners are told.
            onChanged?.Invoke();

            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public async Task OpenBrowser(Uri uri)
        {
            await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
    }
}
