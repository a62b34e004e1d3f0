// Stand-in for the Maps host's command: runs its action and evaluates its CanExecute condition.
using System;
using System.Windows.Input;

namespace Maps.Plugins.ViewModels
{
    public interface IMapsCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    /// <summary>Creates the host's commands.</summary>
    public static class Command
    {
        public static IMapsCommand CreateCommand(string name, Action<object> execute, Func<object, bool> canExecute) => new MapsCommand(execute, canExecute, name);
    }

    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public MapsCommand(Action<object> execute, Func<object, bool> canExecute, string name = null, bool isAsyncOperation = true)
        {
            this.execute = execute;
            this.canExecute = canExecute ?? (_ => true);
            Name = name;
        }

        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name = null, bool isAsyncOperation = true)
            : this(execute, _ => canExecute(), name, isAsyncOperation)
        {
        }

        public MapsCommand(Action<object> execute, string name = null)
            : this(execute, (Func<object, bool>)null, name)
        {
        }

        public event EventHandler CanExecuteChanged;

        public string Name { get; }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
