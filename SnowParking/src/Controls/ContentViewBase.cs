/*
 * Base view that gives subclasses a SetProperty helper for field-backed properties, raising
 * PropertyChanged only when the value really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class ContentViewBase : ContentView, INotifyPropertyChanged
    {
        public ContentViewBase()
        {
        }

        /// <summary>
        /// Returns false and changes nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value, runs onChanged before notifying, and returns true.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);

            return true;
        }
    }
}
