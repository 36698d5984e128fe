/*
 * Base for page models: it raises INotifyPropertyChanged for bindings and wraps Acr.UserDialogs
 * alerts and confirms as awaitable calls. Derived classes write through SetProperty, which raises
 * a change only when the value differs. Computed properties are refreshed by calling
 * OnPropertyChanged directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace SnowParking.PageModels
{
    public class PageModelBase : INotifyPropertyChanged, IDisposable
    {
        #region Constructors

        public PageModelBase()
        {
        }

        #endregion


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Methods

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
        /// Returns the user's answer and, when a callback is given, first passes the same answer to
        /// it.
        /// </summary>
        public async Task<bool> DisplayConfirm(string title, string message, string okButtonText, System.Action<bool> action = null, string cancelButtonText = "")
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

        /// <summary>
        /// Replaces every handler with an empty one, so later property changes reach no subscriber.
        /// </summary>
        public virtual void Dispose()
        {
            this.PropertyChanged = (a, b) => { };
        }

        /// <summary>
        /// Reads a public instance property by name through reflection. The name must match such a
        /// property, and its value must cast to T.
        /// </summary>
        public T GetPropertyValue<T>(string name)
        {
            return (T)GetType().GetProperty(name).GetValue(this);
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Equal values return false without raising, so bindings are not refreshed by no-op
            // writes.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is copied to a local first, so an unsubscribe between the null test and
            // the call cannot null it out.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
