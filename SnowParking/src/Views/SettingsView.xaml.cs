/*
 * Keeps the settings screen's switches and version label in step with its SettingsViewModel, in
 * both directions. The first non-null binding context sets the version text and subscribes to the
 * view model's property changes. From then on, changes to the start-on-map and broken-JSON
 * properties are pushed into their switches, and a new latest store version rewrites the label.
 * Going the other way, each switch's toggle handler sends the new state to a matching view model
 * command.
 */
using System.ComponentModel;
using SnowParking.Controls;
using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SnowParking.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ViewBase
    {
        /// <summary>
        /// Set on the first non-null binding context, so later binding contexts neither refresh the
        /// version text nor add another subscription.
        /// </summary>
        private bool isInitialized = false;

        public SettingsView()
        {
            InitializeComponent();
        }

        #region Event Handelers

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext == null) return;

            if (isInitialized) return;

            SetVersionText();

            isInitialized = true;

            SettingsViewModel vm = BindingContext as SettingsViewModel;
            vm.PropertyChanged += Vm_PropertyChanged;
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SettingsViewModel vm = BindingContext as SettingsViewModel;

            // A property name can match only one of the three checks, so at most one control is
            // updated per notification.
            if (e.PropertyName == nameof(vm.ShouldStartOnMap))
            {
                // Setting IsToggled raises the switch's Toggled event when the value differs, so
                // StartOnMapSwitch_Toggled then runs the command with the view model's own value.
                startOnMapSwitch.IsToggled = vm.ShouldStartOnMap;
            }
            else if (e.PropertyName == nameof(vm.AppVersionLatestAvailable))
            {
                SetVersionText();
            }

            if (e.PropertyName == nameof(vm.ShouldCallBrokenJson))
            {
                shouldRunBrokenJsonSwitch.IsToggled = vm.ShouldCallBrokenJson;
            }
        }

        private void SetVersionText()
        {
            // The installed AppInfo.VersionString and the store's latest version, which stays
            // blank until it arrives.
            versionLabel.Text = $"{AppResources.AppBuild} {AppInfo.VersionString}\n{AppResources.AppStoreLatestVersion} {(BindingContext as SettingsViewModel)?.AppVersionLatestAvailable}";
        }

        /// <summary>
        /// Each toggle handler reads the sending switch's new state and passes it as the parameter
        /// to its matching view model command.
        /// </summary>
        private void StartOnMapSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            bool isToggled = (sender as Switch).IsToggled;

            SettingsViewModel vm = BindingContext as SettingsViewModel;
            vm.SetStartOnMapCommand.Execute(isToggled);
        }

        private void PushAlertsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            bool isToggled = (sender as Switch).IsToggled;

            SettingsViewModel vm = BindingContext as SettingsViewModel;
            vm.SetIsPushEnabledCommand.Execute(isToggled);
        }

        private void ShouldCallBrokenJsonSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            bool isToggled = (sender as Switch).IsToggled;

            SettingsViewModel vm = BindingContext as SettingsViewModel;
            vm.SetShouldCallBrokenJson.Execute(isToggled);
        }

        private void ShouldRunAzureProdSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            bool isToggled = (sender as Switch).IsToggled;

            SettingsViewModel vm = BindingContext as SettingsViewModel;
            vm.SetShouldRunAzureProdCommand.Execute(isToggled);
        }

        #endregion
    }
}
