/*
 * Test timer whose elapse is triggered by hand: ElapseTime calls the registered handler
 * synchronously, and starting, stopping and the interval have no effect.
 */
using System;
using AlveRio.Interfaces;

namespace GarviLix.WorkFlow
{
    public class FakeTimer : ITimer
    {
        private Action _timeElapsedHandler;
        public void RegisterHandler(Action timeElapsedHandler)
        {
            _timeElapsedHandler = timeElapsedHandler;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Throws NullReferenceException if RegisterHandler has not been called first.
        /// </summary>
        public void ElapseTime()
        {
            _timeElapsedHandler();
        }

        public void SetInterval(int intervalMS)
        {
        }

    }
}
