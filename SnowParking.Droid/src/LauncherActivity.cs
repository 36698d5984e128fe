using Android.App;
using Android.Content;
using Android.OS;

namespace SnowParking.Droid
{
    /// <summary>
    /// The activity Android starts the app through; it hands over to MainActivity and closes.
    /// </summary>
    [Activity(Label = "Parking Rules", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true)]
    public class LauncherActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
