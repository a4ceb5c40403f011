/*
 * Debounces a callback on the WPF dispatcher: each Schedule call stops any pending timer and
 * starts a fresh one, so only the date and flag from the latest call reach the callback, once, one
 * interval after that call.
 */
using System;
using System.Windows.Threading;

namespace Routing {
    internal class DelayedAction {
        private TimeSpan interval;
        private Action<DateTime, bool> callback;

        private DispatcherTimer timer;
        private DateTime date;
        private bool flag;

        public DelayedAction(TimeSpan timerInterval, Action<DateTime, bool> timesUpCallback) {
            interval = timerInterval;
            callback = timesUpCallback;
        }

        public void Schedule(DateTime date, bool flag) {
            if (timer != null) {
                timer.Stop();
            }

            timer = new DispatcherTimer();
            timer.Tick += OnTimerTick;
            timer.Interval = interval;
            timer.Start();

            this.date = date;
            this.flag = flag;
        }

        /// <summary>
        /// Stopping the timer first makes the callback fire once per Schedule call rather than on
        /// every interval.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs args) {
            timer.Stop();
            callback(date, flag);
        }
    }
}
