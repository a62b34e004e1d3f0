// Stand-in for the Maps host's dialog service: records what it shows and answers with what the caller queued; unqueued, only an OK-only message is answered (OK).
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Rendario.Applications.Perseus.Base.Interfaces;

namespace Maps.Plugins.Interfaces.Services.DialogService
{
    public interface IDialogService
    {
        FilePromptResults PromptForOpenFile(string title, string initialDirectory = null, string selectedFile = null, string filter = null, string defaultFileExt = null);

        FilePromptResults PromptForSaveFile(string title, string initialDirectory = null, string selectedFile = null, string filter = null, string defaultFileExt = null);

        Result ShowMessage(string title, string message, ButtonPreset messageButtons = ButtonPreset.Ok, DialogIcon dialogIcon = DialogIcon.None);

        void ShowUnexpectedError(string message, Exception exception);

        void ShowCustomDialog(IDialogViewModel dialog);

        Result ShowCustomContentDialog(string title, object content, ButtonPreset buttons);
    }

    public class FilePromptResults
    {
        public Result Result { get; set; }

        public string SelectedFilename { get; set; }
    }

    public class DialogService : IDialogService
    {
        /// <summary>File names the user picks, in order; null cancels the prompt.</summary>
        public Queue<string> FileAnswers { get; } = new Queue<string>();

        /// <summary>Buttons the user presses in message and content dialogs, in order.</summary>
        public Queue<Result> Answers { get; } = new Queue<Result>();

        /// <summary>What the user does in each custom dialog or with each dialog content, in order.</summary>
        public Queue<Action<object>> DialogActions { get; } = new Queue<Action<object>>();

        /// <summary>Everything shown, one line each.</summary>
        public List<string> Shown { get; } = new List<string>();

        public FilePromptResults PromptForOpenFile(string title, string initialDirectory = null, string selectedFile = null, string filter = null, string defaultFileExt = null)
        {
            return Prompt(title);
        }

        public FilePromptResults PromptForSaveFile(string title, string initialDirectory = null, string selectedFile = null, string filter = null, string defaultFileExt = null)
        {
            return Prompt(title);
        }

        public Result ShowMessage(string title, string message, ButtonPreset messageButtons = ButtonPreset.Ok, DialogIcon dialogIcon = DialogIcon.None)
        {
            Shown.Add($"{title}: {message}");
            return Answer(Answers, $"{title}: {message}", messageButtons == ButtonPreset.Ok);
        }

        public void ShowUnexpectedError(string message, Exception exception)
        {
            Shown.Add($"Error: {message} ({exception.Message})");
        }

        public void ShowCustomDialog(IDialogViewModel dialog)
        {
            Shown.Add(dialog.Title);
            if (dialog is IClosing closing)
            {
                closing.Closing += (_, _) => closing.SetClosed();
            }

            if (DialogActions.Count > 0)
            {
                DialogActions.Dequeue()(dialog);
            }
        }

        public Result ShowCustomContentDialog(string title, object content, ButtonPreset buttons)
        {
            Shown.Add(title);
            if (DialogActions.Count > 0)
            {
                DialogActions.Dequeue()(content);
            }

            return Answer(Answers, title, false);
        }

        /// <summary>Gets the queued answer; with none queued, OK to a message whose only button is OK.</summary>
        internal static Result Answer(Queue<Result> answers, string question, bool okOnly)
        {
            if (answers.Count > 0)
            {
                return answers.Dequeue();
            }

            return okOnly ? Result.Ok : throw new InvalidOperationException($"No answer is queued for \"{question}\".");
        }

        private FilePromptResults Prompt(string title)
        {
            Shown.Add(title);
            string file = FileAnswers.Count > 0 ? FileAnswers.Dequeue() : null;
            return new FilePromptResults { Result = file == null ? Result.Cancel : Result.Ok, SelectedFilename = file };
        }
    }
}
