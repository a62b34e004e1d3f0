// Stand-in for the Maps host's job director and background runner, and the Perseus base's enum descriptions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Old = Rendario.Applications.Perseus.Base.Interfaces;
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

    public class JobDirector : IAcquisitionJobDirector, Old.IJobDirector
    {
        private JobState state;
        private event EventHandler<Old.CurrentJobChangedEventArgs> OldCurrentJobChanged;

        public event EventHandler StateChanged;

        public event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        public event EventHandler QueuedJobsChanged;

        event EventHandler<Old.CurrentJobChangedEventArgs> Old.IJobDirector.CurrentJobChanged
        {
            add => OldCurrentJobChanged += value;
            remove => OldCurrentJobChanged -= value;
        }

        public JobState State
        {
            get => state;
            set
            {
                state = value;
                if (value == JobState.Idle && QueuedJobs.Remove(CurrentJob))
                {
                    QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
                }

                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        Old.JobState Old.IJobDirector.State => (Old.JobState)Enum.Parse(typeof(Old.JobState), State.ToString());

        public Old.IJob CurrentJob { get; private set; }

        /// <summary>Gets the jobs to run, the running one first: it leaves the queue when the director turns idle.</summary>
        public IList<Old.IJob> QueuedJobs { get; } = new List<Old.IJob>();

        public bool QueueJob(Old.IJob job)
        {
            QueuedJobs.Add(job);
            QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void ClearQueue()
        {
            QueuedJobs.Clear();
            QueuedJobsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool TryStart()
        {
            if (State == JobState.Running || QueuedJobs.Count == 0)
            {
                return false;
            }

            CurrentJob = QueuedJobs[0];
            CurrentJobChanged?.Invoke(this, new CurrentJobChangedEventArgs(CurrentJob));
            OldCurrentJobChanged?.Invoke(this, new Old.CurrentJobChangedEventArgs(CurrentJob));
            State = JobState.Running;
            return true;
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
    /// <summary>The older job states; the names for not running are aliases.</summary>
    public enum JobState
    {
        Idle,
        Stopped = Idle,
        Running,
        Paused,
    }

    public class CurrentJobChangedEventArgs : EventArgs
    {
        public CurrentJobChangedEventArgs(IJob currentJob)
        {
            CurrentJob = currentJob;
        }

        public IJob CurrentJob { get; }
    }

    public interface IJob
    {
        string DisplayName { get; }
    }

    /// <summary>The older interface of the host's job director, with its queue.</summary>
    public interface IJobDirector
    {
        event EventHandler StateChanged;

        event EventHandler<CurrentJobChangedEventArgs> CurrentJobChanged;

        event EventHandler QueuedJobsChanged;

        JobState State { get; }

        IList<IJob> QueuedJobs { get; }

        bool QueueJob(IJob job);

        void ClearQueue();

        /// <summary>Starts the first queued job when none runs.</summary>
        bool TryStart();
    }
}
