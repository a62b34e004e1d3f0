// Stand-in for the Maps host's interface of a view model shown as a dialog.
using System;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs
{
    public interface IDialogViewModel : IViewModel
    {
        event EventHandler HideRequested;

        string Title { get; set; }

        IViewModel Content { get; set; }

        bool IsModal { get; set; }

        bool IsSynchronous { get; set; }

        Result Result { get; set; }

        Result ShowDialog();

        void Hide();
    }
}
