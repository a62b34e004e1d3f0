// Stand-in for the Maps host's UI dispatcher: runs the action at once on the caller's thread.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public interface IDispatcherService
    {
        void BeginInvoke(Action action);

        void Invoke(Action action);
    }

    public class DispatcherService : IDispatcherService
    {
        public void BeginInvoke(Action action) => action();

        public void Invoke(Action action) => action();
    }
}
