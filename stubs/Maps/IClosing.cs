// Stand-in for the Perseus host's interface of a view model that asks its view to close.
using System;

namespace Rendario.Applications.Perseus.Base.Interfaces
{
    public interface IClosing
    {
        event EventHandler Closing;

        bool IsClosing { get; }

        void SetClosed();
    }
}
