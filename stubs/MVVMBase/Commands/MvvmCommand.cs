// Stand-in for MVVMBase.Commands.MvvmCommand: an ICommand that runs a synchronous or an
// asynchronous action with the command parameter.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MVVMBase.Commands
{
    public class MvvmCommand : ICommand
    {
        private readonly Func<object?, Task> _action;

        public MvvmCommand(Action<object?> action) : this(p => { action(p); return Task.CompletedTask; }) { }

        public MvvmCommand(Func<object?, Task> action) => _action = action;

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public async void Execute(object? parameter) => await _action(parameter);
    }
}
