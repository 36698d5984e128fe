/*
 * Content view with no logic beyond loading its XAML layout.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using SnowParking.Helpers;

namespace SnowParking.Controls
{
    public partial class DebugView : ContentView
	{
		public DebugView()
		{
			// Creates the elements declared in the XAML.
			InitializeComponent();
		}
	}
}
