// Stand-in for the Maps host's system lock: locked while any holder keeps its lock.
using System;
using System.Collections.Generic;

namespace Maps.Plugins.Interfaces.Services
{
    public interface ISystemLockService
    {
        event EventHandler IsLockedChanged;

        bool IsLocked { get; }

        IDisposable Lock(object key);
    }

    public class SystemLockService : ISystemLockService, Rendario.Applications.Perseus.Plugin.Interfaces.Services.ISystemLockService
    {
        private readonly HashSet<object> holders = new HashSet<object>();

        public event EventHandler IsLockedChanged;

        public bool IsLocked
        {
            get
            {
                lock (holders)
                {
                    return holders.Count > 0;
                }
            }
        }

        public IDisposable Lock(object key)
        {
            Change(() => holders.Add(key));
            return new Releaser(() => Change(() => holders.Remove(key)));
        }

        private void Change(Action change)
        {
            bool wasLocked = IsLocked;
            lock (holders)
            {
                change();
            }

            if (wasLocked != IsLocked)
            {
                IsLockedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private sealed class Releaser : IDisposable
        {
            private Action release;

            public Releaser(Action release)
            {
                this.release = release;
            }

            public void Dispose()
            {
                release?.Invoke();
                release = null;
            }
        }
    }
}
