namespace DorbeRixLibraries.Interfaces
{
    /// <summary>
    /// A long process that a window starts through an external event: the handler runs
    /// ExecuteLongProcess in the API context, the window asks LongProcessCompleted afterwards.
    /// </summary>
    public interface ILaunchedViaExternalEvent
    {
        void LaunchViaExternalEvent();
        void ExecuteLongProcess();
        bool LongProcessCompleted();
    }
}
