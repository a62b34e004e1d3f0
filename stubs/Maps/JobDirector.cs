// Stand-in for the Maps host's job director and background runner, and the Perseus base's enum descriptions.
using System;
using System.ComponentModel;
using System.Linq;

namespace Maps.Common.PerseusBase
{
    public enum JobState
    {
        Idle,
        None = Idle,
        Stopped = Idle,
        Running,
        Paused,
    }

    public class CurrentJobChangedEventArgs : EventArgs
    {
        public CurrentJobChangedEventArgs(object currentJob)
        {
            CurrentJob = currentJob;
        }

        public object CurrentJob { get; }
    }

    public interface IJobDirector
    {
        event EventHandler StateChanged;

        event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        event EventHandler QueuedJobsChanged;

        JobState State { get; }
    }

    public interface IAcquisitionJobDirector : IJobDirector
    {
    }

    public class JobDirector : IAcquisitionJobDirector, Rendario.Applications.Perseus.Base.Interfaces.IJobDirector
    {
        private JobState state;

        public event EventHandler StateChanged;

        public event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        public event EventHandler QueuedJobsChanged;

        public JobState State
        {
            get => state;
            set
            {
                state = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Runs work away from the UI and reports when it is done.</summary>
    public interface IBackgroundRunnable
    {
        void RunBackgroundTask(Action task, Action done);
    }

    /// <summary>Runs the task on the caller's thread, logs its failure and always reports it done.</summary>
    public class BackgroundRunner : IBackgroundRunnable
    {
        public void RunBackgroundTask(Action task, Action done)
        {
            try
            {
                task();
            }
            catch (Exception ex)
            {
                Maps.LoggingService.Log.Error(this, "Background task failed", ex);
            }
            finally
            {
                done();
            }
        }
    }

    public static class EnumExtensions
    {
        /// <summary>Gets the description of the value (of any of its names that has one), else its name.</summary>
        public static string GetEnumDescription(this Enum value)
        {
            var description = value.GetType().GetFields()
                .Where(field => field.IsLiteral && Equals(field.GetValue(null), value))
                .SelectMany(field => field.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>())
                .FirstOrDefault();
            return description?.Description ?? value.ToString();
        }
    }
}

namespace Rendario.Applications.Perseus.Base.Interfaces
{
    /// <summary>The older name of the host's job director.</summary>
    public interface IJobDirector : Maps.Common.PerseusBase.IJobDirector
    {
    }
}
