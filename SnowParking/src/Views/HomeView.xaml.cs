/*
 * Binds the map button to its view model command and raises the call buttons in their grid, once,
 * on the first non-null binding context.
 */
using SnowParking.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SnowParking.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ViewBase
    {
        /// <summary>
        /// Set after the first setup so that later binding context changes skip it.
        /// </summary>
        private bool isInitialized = false;

        public HomeView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (null == BindingContext || isInitialized)
            {
                return;
            }

            goToMapButton.SetBinding(Button.CommandProperty, nameof(HomeViewModel.GoToMapCommand));

            // RaiseChild moves each child to the top of the grid's z-order, so call311Button,
            // raised last, is drawn above the rest.
            callButtonSocialGrid.RaiseChild(callHotlineButtonStack);
            callButtonSocialGrid.RaiseChild(callHotlineButton);
            callButtonSocialGrid.RaiseChild(call311ButtonStack);
            callButtonSocialGrid.RaiseChild(call311Button);

            isInitialized = true;
        }
    }
}
