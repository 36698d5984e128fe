/*
 * Base view that forwards its OnAppearing and OnDisappearing calls to the matching commands of the
 * bound view model. It skips the call when no binding context is set, and a context that is not a
 * ViewModelBase fails the cast.
 */
using System.Runtime.CompilerServices;
using SnowParking.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SnowParking.Views
{
    public partial class ViewBase : ContentView
    {
        public ViewBase()
        {
            InitializeComponent();
        }

        protected virtual void OnAppearing()
        {
            var bindingContext = (ViewModelBase)BindingContext;
            if (bindingContext == null) return;

            bindingContext.OnAppearingCommand.Execute(null);
        }

        protected virtual void OnDisappearing()
        {
            var bindingContext = (ViewModelBase)BindingContext;
            if (bindingContext == null) return;

            bindingContext.OnDisappearingCommand.Execute(null);
        }
    }
}
