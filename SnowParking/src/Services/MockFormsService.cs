/*
 * Implements IFormsService with fixed, immediate answers: the app always counts as up to date, the
 * store version is a constant string, and store and browser navigation do nothing. Actions run on
 * the caller's thread or on a thread-pool task rather than being dispatched to the UI thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SnowParking.Services
{
    public class MockFormsService : IFormsService
    {

        #region Constructor

        public MockFormsService()
        {

        }

        #endregion // Constructor

        #region Methods

        public async Task<bool> GetIsUsingLatestVersion()
        {
            // Task.Delay(0) completes at once, so these methods finish synchronously while keeping
            // the async signature.
            await Task.Delay(0);
            return true;
        }

        public async Task<string> GetLatestAppStoreVersion()
        {
            await Task.Delay(0);
            return "6.0.0";
        }

        public async Task GoToLatestVersionInAppStore()
        {
            await Task.Delay(0);
        }

        public  void OnMainThread(Action action)
        {
            // Runs the action directly on whatever thread calls this.
            action.Invoke();
        }

        public async Task OnMainThreadAsync(Action action)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // The Task.Run result is not awaited; completion comes through taskCompletionSource
            // instead, so an exception from the action faults the awaited task and is rethrown to
            // the caller.
            Task
                .Run(() =>
                {
                    try
                    {
                        action.Invoke();
                        taskCompletionSource.SetResult(true);
                    }
                    catch (Exception exception)
                    {
                        taskCompletionSource.TrySetException(exception);
                        taskCompletionSource.TrySetResult(false);
                    }
                })
            .ConfigureAwait(false);

            await taskCompletionSource.Task;

        } // end method


        public async Task OpenBrowser(Uri uri)
        {
            await Task.Delay(0);

        } // end method

        #endregion // Methods
    }
}
