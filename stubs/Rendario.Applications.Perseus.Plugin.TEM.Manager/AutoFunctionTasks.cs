// Stand-in for the auto-function task types shared by the plug-in back end: task states, execution statuses, results.
using System;

namespace Rendario.Applications.Common.Tasks
{
    public enum TaskState
    {
        Completed,
        Canceled,
        Failed,
    }

    /// <summary>Execution statuses of an auto-function routine; <see cref="Running"/> is the newer name of <see cref="Acquiring"/>.</summary>
    public enum TaskExecutionStatus
    {
        Pending,
        Initializing,
        Acquiring,
        Running = Acquiring,
        Analyzing,
        Correcting,
        Pausing,
        Aborted,
        Completed,
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.Helper
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

namespace Rendario.Applications.Perseus.Plugin.TEM.Manager.AutoFunctions
{
    using Rendario.Applications.Common.Tasks;

    public interface IAutoFunctionTaskResult
    {
        TaskState State { get; }

        string NotificationMessage { get; }
    }

    public class AutoFunctionTaskResult : IAutoFunctionTaskResult
    {
        public AutoFunctionTaskResult(TaskState state, string notificationMessage)
        {
            State = state;
            NotificationMessage = notificationMessage;
        }

        public TaskState State { get; }

        public string NotificationMessage { get; }
    }
}
