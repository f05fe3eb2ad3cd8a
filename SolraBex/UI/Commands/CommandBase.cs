/*
 * Base for UI commands implementing ICommand. Subclasses supply Execute, and CanExecute reports
 * true unless it is overridden.
 */
using System;
using System.Windows.Input;

namespace Amazon.CloudDrive.UI.Commands
{
    public abstract class CommandBase : ICommand
    {
        public abstract void Execute(object parameter);

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual event EventHandler CanExecuteChanged
        {
            add => throw new NotImplementedException();
            remove => throw new NotImplementedException();
        }
    }
}
