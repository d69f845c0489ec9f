using System;
using System.Threading;
using System.Windows;


namespace ZalroRel.ViewModels
{
    /// <summary>
    /// Runs an action once on the UI thread after a delay; each Defer restarts the wait, giving
    /// debounce behaviour.
    /// </summary>
    public class DeferredAction : IDisposable
    {
        private Timer timer;

        /// <summary>
        /// Create an action to take at some later point in time.
        /// </summary>
        /// <param name="action">Action to be taken</param>
        public static DeferredAction Create(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            return new DeferredAction(action);
        }

        /// <summary>
        /// Deferred action constructor taking the action 
        /// to be performed.
        /// </summary>
        private DeferredAction(Action action)
        {
            // Created without a due time, so nothing fires until Defer is called.
            timer = new Timer((state) => 
            {
                // The action has to run on the UI thread.
                // This is not terribly uncommon to have 
                // to do in a UI application.
                Application.Current.Dispatcher.Invoke(action);
            });
        }

        /// <summary>
        /// Defer for a specific amount of time.
        /// </summary>
        public void Defer(TimeSpan delay)
        {
            // The infinite period makes the timer fire once; calling again before it fires pushes
            // it back.
            timer.Change(delay, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// IDisposable implementation.  
        /// 
        /// Just gets the timer ready to be garbage collected.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }
}
