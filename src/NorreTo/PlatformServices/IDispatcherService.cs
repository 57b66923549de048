/*
 * Runs an action on the dispatcher thread.
 */
namespace NorreTo.PlatformServices
{
    public interface IDispatcherService
    {
        void ExecuteOnDispatcherThread(System.Action action);
    }
}
