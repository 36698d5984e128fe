// The phone's stand-in: one console process that runs the main loop, launches the app through its
// MainLauncher activity as Android would, and reads typed lines as the user's input. The screen is
// shown as text by walking the live Xamarin.Forms tree; nothing is laid out or drawn.
using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace SnowParking.Host
{
    public static class Program
    {
        /// <summary>
        /// The app's Android head, which holds the launcher activity and the messaging service.
        /// </summary>
        private const string AppAssemblyName = "SnowParking.Droid";

        public static int Main(string[] args)
        {
            var looper = Looper.Prepare();
            var appAssembly = Assembly.Load(AppAssemblyName);
            var phone = new Phone(looper, appAssembly);
            phone.Launch();

            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            while (true)
            {
                // Work from the app goes on while the user thinks.
                string line = null;
                while (!lines.IsCompleted && !lines.TryTake(out line, 0)) looper.RunUntilIdle(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
                if (line == null) return 0;
                if (!phone.Run(line.Trim())) return 0;
            }
        }
    }
}
