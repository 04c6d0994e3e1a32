using System;

namespace AlveRio.Interfaces
{
    /// <summary>
    /// A timer that calls one registered handler when its interval runs out.
    /// </summary>
    public interface ITimer
    {
        void RegisterHandler(Action timeElapsedHandler);
        void Start();
        void Stop();
        void SetInterval(int intervalMS);
        void ElapseTime();
    }
}
