/*
 * Backs the home tab. It tracks the current tab so the view knows when it is shown, switches a
 * full-screen snow status display on and off, and asks for a move to the map tab through the
 * message service. Each command posts its work to the UI thread before it changes state or sends
 * the message.
 */
using Xamarin.Forms;

using SnowParking.Models;
using SnowParking.Services;

namespace SnowParking.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        #region Private Fields
        private IMessagePubSubService _messagePubSubService;

        /// <summary>
        /// Starts as Startup, so IsViewVisible stays false until the tab is set to Home.
        /// </summary>
        private TabType currentTab = TabType.Startup;
        private bool isSnowStatusFullScreen = false;
        #endregion

        #region Constructors
        public HomeViewModel(IMessagePubSubService messagePubSubService)
        {
            _messagePubSubService = messagePubSubService;

            GoToMapCommand = new Command(() => Device.BeginInvokeOnMainThread(() => _messagePubSubService.SendChangeTabMessage(TabType.Map)));
            HideFullScreenSnowStatusCommand = new Command(() => Device.BeginInvokeOnMainThread(() => IsSnowStatusFullScreen = false));
            ShowFullScreenSnowStatusCommand = new Command(() => Device.BeginInvokeOnMainThread(() => IsSnowStatusFullScreen = true));
        }
        #endregion

        #region Overridden Methods
        protected override void OnAppearing(object commandParameter)
        {
            base.OnAppearing(commandParameter);
            // IsViewVisible is computed, so its notice is raised by hand when the view appears.
            OnPropertyChanged(nameof(IsViewVisible));
        }
        #endregion

        #region Public Properties
        public Command GoToMapCommand { get; set; }
        public Command GoToUrlCommand { get; set; }
        public Command HideFullScreenSnowStatusCommand { get; private set; }
        public Command ShowFullScreenSnowStatusCommand { get; private set; }
        public TabType CurrentTab
        {
            get { return currentTab; }
            set
            {
                SetProperty(ref currentTab, value);

                OnPropertyChanged(nameof(IsViewVisible));
            }
        }

        /// <summary>
        /// Not stored; the CurrentTab setter raises its notice after each tab change.
        /// </summary>
        public bool IsViewVisible => currentTab == TabType.Home;
        public bool IsSnowStatusFullScreen
        {
            get { return isSnowStatusFullScreen; }
            set
            {
                SetProperty(ref isSnowStatusFullScreen, value);
                
                OnPropertyChanged(nameof(IsSnowStatusFullScreen));
            }
        }
        #endregion
    }
}
