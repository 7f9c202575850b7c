/*
 * Wraps delegates as a WPF ICommand with a typed parameter. Untyped ICommand calls are converted
 * through Cast before they reach the typed delegates. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own schedule; this class
 * never raises the event itself.
 */
using System;
using System.Windows.Input;

namespace EPPlus.Util
{
    public sealed class DelegateCommand<T> : ICommand
    {
        private Action<T> _execute;
        private Func<T, Boolean> _canExecute;
        
        /// <summary>
        /// Computed once per closed generic type in the static constructor, so Cast avoids repeated
        /// reflection.
        /// </summary>
        private static readonly bool IS_VALUE_TYPE;

        static DelegateCommand()
        {
            IS_VALUE_TYPE = typeof(T).IsValueType;
        }

        /// <summary>
        /// Without a predicate, the command can always execute.
        /// </summary>
        public DelegateCommand(Action<T> execute) : this(execute, (T o) => true) { }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute.Invoke(parameter);
        }

        public void Execute(T parameter)
        {
            _execute.Invoke(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Cast(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Cast(parameter));
        }

        private T Cast(object parameter)
        {
            // For a value-type T, a null parameter becomes default(T), such as 0 for int, instead
            // of failing the unboxing cast. A non-null object of the wrong type still throws
            // InvalidCastException.
            if (parameter == null && IS_VALUE_TYPE)
                return default(T);
            return (T)parameter;
        }
    }
}
