// Stand-in for the Perseus host's older services: message boxes answered from a queue, layer locks, the system lock's older name.
using System;
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.Interfaces.Services
{
    public enum ShowMessageButtons
    {
        OkCancel,
        YesNo,
        YesNoCancel,
    }

    public enum ShowMessageImage
    {
        Question,
        Warning,
    }

    public enum ShowMessageResult
    {
        Ok,
        Cancel,
        Yes,
        No,
    }

    public interface IMessageService
    {
        ShowMessageResult ShowMessage(string message, string caption, ShowMessageButtons buttons, ShowMessageImage image);
    }

    public class MessageService : IMessageService
    {
        /// <summary>Gets the buttons the user presses, in order; every message is a question, so each needs one.</summary>
        public Queue<ShowMessageResult> Answers { get; } = new Queue<ShowMessageResult>();

        public List<string> Shown { get; } = new List<string>();

        public ShowMessageResult ShowMessage(string message, string caption, ShowMessageButtons buttons, ShowMessageImage image)
        {
            Shown.Add($"{caption}: {message}");
            return Answers.Count > 0 ? Answers.Dequeue() : throw new InvalidOperationException($"No answer is queued for \"{caption}: {message}\".");
        }
    }

    public interface ILayerLock
    {
        bool IsLocked { get; }
    }

    public interface ILayerLockService
    {
        ILayerLock this[Guid layerGuid] { get; }
    }

    public class LayerLockService : ILayerLockService
    {
        private readonly HashSet<Guid> locked = new HashSet<Guid>();

        public ILayerLock this[Guid layerGuid] => new LayerLock(locked.Contains(layerGuid));

        public void SetLocked(Guid layerGuid, bool isLocked)
        {
            if (isLocked)
            {
                locked.Add(layerGuid);
            }
            else
            {
                locked.Remove(layerGuid);
            }
        }

        private class LayerLock : ILayerLock
        {
            public LayerLock(bool isLocked)
            {
                IsLocked = isLocked;
            }

            public bool IsLocked { get; }
        }
    }

    /// <summary>The older name of the host's system lock.</summary>
    public interface ISystemLockService : Maps.Plugins.Interfaces.Services.ISystemLockService
    {
    }
}
