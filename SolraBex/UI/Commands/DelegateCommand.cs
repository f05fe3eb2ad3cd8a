/*
 * Adapts caller-supplied delegates to ICommand, passing the command parameter unchanged to both.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Commands
{
    public class DelegateCommand : CommandBase
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Without a predicate, CanExecute is true for every parameter.
        /// </summary>
        public DelegateCommand([NotNull] Action<object> execute) : this(execute, delegate { return true; })
        {
        }

        /// <summary>
        /// Both delegates are required; a null one makes the matching method throw
        /// NullReferenceException when it is called.
        /// </summary>
        public DelegateCommand([NotNull] Action<object> execute, [NotNull] Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute([CanBeNull] object parameter)
        {
            return _canExecute(parameter);
        }
        
        public override void Execute([CanBeNull] object parameter)
        {
            _execute(parameter);
        }
    }
}
