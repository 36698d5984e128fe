using SnowParking.Controls;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    // Custom WebView implementation with URL bindable property
    public class CustomWebView : WebView
    {
        // URL property for the webview
        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        // BindableProperty that handles changes to Url
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(
            "Url",
            typeof(string),
            typeof(CustomWebView),
            null,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The new value is written back through Url, which already holds it.
                var control = (CustomWebView)bindable;
                control.Url = (string)newValue;
            });
    }
}
