// Stand-in for the Maps host's dialog view models (views side): a dialog with content, buttons and a result, shown through the host.
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons
{
    public class ButtonViewModel
    {
        public ButtonViewModel(ICommand command)
        {
            Command = command;
        }

        public ICommand Command { get; }

        public string Text { get; set; }

        public string ToolTip { get; set; }

        public bool IsCancel { get; set; }

        public bool IsDefault { get; set; }

        public string AutomationId { get; set; }
    }
}

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs
{
    using Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.Buttons;

    public abstract class DialogViewModelBase : ViewModelBase
    {
        /// <summary>Gets or sets what the host does to show a dialog until it is closed: the user's part.</summary>
        public static Action<DialogViewModelBase> Host { get; set; }

        public string Title { get; set; }

        public bool IsModal { get; set; }

        public Result Result { get; set; }

        public bool IsClosed { get; private set; }

        public ObservableCollection<ButtonViewModel> Buttons { get; } = new ObservableCollection<ButtonViewModel>();

        public Result ShowDialog()
        {
            Host?.Invoke(this);
            return Result;
        }

        public virtual void Close() => IsClosed = true;
    }
}

namespace Maps.Plugins.Views.Services.DialogFactoryService.Dialogs.MessageDialog
{
    public class MessageDialogViewModel<T> : DialogViewModelBase
        where T : IViewModel
    {
        public T Content { get; set; }
    }
}
