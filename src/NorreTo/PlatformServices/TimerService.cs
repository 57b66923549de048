/*
 * Creates a timer that calls back every period and returns it as an IDisposable.
 */
using System;

namespace NorreTo.PlatformServices
{
    public delegate void TimerServiceCallback();

    public interface ITimerService
    {
        IDisposable CreatePeriodicTimer(TimeSpan period, TimerServiceCallback callback);
    }
}
