/*
 * Wraps a System.Timers.Timer behind ITimer so that one registered Action runs after a delay, with
 * a default of 5000 ms. AutoReset is false, so each Start gives at most one call, and another
 * Start is needed for the next one. Stop, Start and SetInterval act directly on the wrapped timer.
 */
using System;
using AlveRio.Interfaces;
using System.Timers;
using System.Threading.Tasks;
using NLog;

namespace AlveRio.Core
{
    public class RenrirenTimer : ITimer
    {
        private System.Timers.Timer _renrirenTimer;
        private Action _timeElapsedHandler;

        private readonly Logger applicationLogger = LogManager.GetCurrentClassLogger();

        public RenrirenTimer(int timePeriodMS = 5000)
        {
            _renrirenTimer = new System.Timers.Timer();
            _renrirenTimer.Interval = timePeriodMS;
            // Elapsed is raised on a thread-pool thread. The lambda starts TimerTriggered and
            // drops its task, so the timer never waits for the handler to finish.
            _renrirenTimer.Elapsed += async (object sender, ElapsedEventArgs e) => TimerTriggered(sender, e);
            _renrirenTimer.AutoReset = false;
        }

        public void RegisterHandler(Action timeElapsedHandler)
        {
            _timeElapsedHandler = timeElapsedHandler;
        }

        private async Task  TimerTriggered(object sender, ElapsedEventArgs e)
        {
            applicationLogger.Debug($"Timer triggered at {e.SignalTime}. Running method {nameof(_timeElapsedHandler)}");
            // A failing handler, or none registered, is logged: nothing awaits the returned task.
            try
            {
                _timeElapsedHandler();
            }
            catch (Exception ex)
            {
                applicationLogger.Error(ex, "Timer handler failed");
            }
        }

        public void Start()
        {
            _renrirenTimer.Start();
        }

        public void Stop()
        {
            _renrirenTimer.Stop();
        }

        /// <summary>
        /// This method exists for ITimer and always throws here, so only another ITimer type can be
        /// made to elapse by hand.
        /// </summary>
        public void ElapseTime()
        {
            throw new NotImplementedException("Real timer doesn't allow externally triggering elapse");
        }

        /// <summary>
        /// System.Timers.Timer rejects an interval of zero or less with an ArgumentException.
        /// </summary>
        public void SetInterval(int intervalMS)
        {
            _renrirenTimer.Interval = intervalMS;
        }
    }
}
