/*
 * Runs an ICommand only when its CanExecute check passes and reports whether it ran; a null
 * command or parameter throws before either method is called.
 */
using System;
using System.Windows.Input;

namespace Amazon.CloudDrive.Helpers
{
    public static class CommandExtensions
    {
        public static bool TryExecute(
            this ICommand command,
            object parameter)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // A refused command returns false and Execute is never called.
            if (!command.CanExecute(parameter))
            {
                return false;
            }

            command.Execute(parameter);

            return true;
        }
    }
}
