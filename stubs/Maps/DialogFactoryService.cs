// Stand-in for the Maps host's dialog factory: records the dialogs it shows and answers message boxes with what the caller queued (unqueued, only an OK-only box: OK).
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageBox;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents;

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog.Contents
{
    public interface IProgressContentViewModel
    {
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.ProgressDialog
{
    public interface IProgressDialogViewModel<out T> : IDisposable
        where T : IProgressContentViewModel
    {
        T Content { get; }

        bool IsCancelVisible { get; set; }

        void ShowDialog();

        void Close();
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageBox
{
    public interface IMessageBoxDialogViewModel
    {
        Result ShowDialog();
    }
}

namespace Maps.Plugins.Interfaces.Services.DialogFactoryService
{
    public interface IDialogFactoryService
    {
        IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message);

        IMessageBoxDialogViewModel CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon);
    }

    public class DialogFactoryService : IDialogFactoryService
    {
        /// <summary>Buttons the user presses in message boxes, in order.</summary>
        public Queue<Result> Answers { get; } = new Queue<Result>();

        /// <summary>Everything shown, one line each.</summary>
        public List<string> Shown { get; } = new List<string>();

        /// <summary>Gets the progress dialogs shown and not yet closed.</summary>
        public List<string> OpenProgressDialogs { get; } = new List<string>();

        public IProgressDialogViewModel<IProgressContentViewModel> CreateProgressDialog(string title, string message) => new ProgressDialogViewModel(this, title, message);

        public IMessageBoxDialogViewModel CreateSimpleMessageBoxDialog(string title, string message, ButtonPreset buttons, DialogIcon icon) => new MessageBoxDialogViewModel(this, $"{title}: {message}", buttons);

        private class MessageBoxDialogViewModel : IMessageBoxDialogViewModel
        {
            private readonly DialogFactoryService factory;
            private readonly string text;
            private readonly ButtonPreset buttons;

            public MessageBoxDialogViewModel(DialogFactoryService factory, string text, ButtonPreset buttons)
            {
                this.factory = factory;
                this.text = text;
                this.buttons = buttons;
            }

            public Result ShowDialog()
            {
                lock (factory)
                {
                    factory.Shown.Add(text);
                    return DialogService.DialogService.Answer(factory.Answers, text, buttons == ButtonPreset.Ok);
                }
            }
        }

        private class ProgressDialogViewModel : IProgressDialogViewModel<IProgressContentViewModel>, IProgressContentViewModel
        {
            private readonly DialogFactoryService factory;
            private readonly string text;

            public ProgressDialogViewModel(DialogFactoryService factory, string title, string message)
            {
                this.factory = factory;
                text = $"{title}: {message}";
            }

            public IProgressContentViewModel Content => this;

            public bool IsCancelVisible { get; set; } = true;

            public void ShowDialog()
            {
                lock (factory)
                {
                    factory.Shown.Add(text);
                    factory.OpenProgressDialogs.Add(text);
                }
            }

            public void Close() => Dispose();

            public void Dispose()
            {
                lock (factory)
                {
                    factory.OpenProgressDialogs.Remove(text);
                }
            }
        }
    }
}
