// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Windows.Input;

namespace Cinch
{
    /// <summary>An ICommand over two delegates: whether it can run (given T1) and what it does (given T2).</summary>
    public class SimpleCommand<T1, T2> : ICommand
    {
        private Func<T1, bool> _canExecuteMethod;
        private Action<T2> _executeMethod;

        public SimpleCommand(Action<T2> executeMethod)
            : this(null, executeMethod)
        {
        }

        public SimpleCommand(Func<T1, bool> canExecuteMethod, Action<T2> executeMethod)
        {
            _canExecuteMethod = canExecuteMethod;
            _executeMethod = executeMethod;
        }

        /// <summary>WPF asks again whenever its CommandManager suggests it.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandRequery.Add(value); }
            remove { CommandRequery.Remove(value); }
        }

        public bool CanExecute(T1 parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        public void Execute(T2 parameter)
        {
            if (_executeMethod != null)
                _executeMethod(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute((T1)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T2)parameter);
        }

        public SimpleCommand()
        {
        }

        public Func<T1, bool> CanExecuteDelegate
        {
            get { return _canExecuteMethod; }
            set { _canExecuteMethod = value; }
        }

        public Action<T2> ExecuteDelegate
        {
            get { return _executeMethod; }
            set { _executeMethod = value; }
        }
    }

    /// <summary>Joins commands to WPF's CommandManager; only a bound view subscribes.</summary>
    internal static class CommandRequery
    {
        public static void Add(EventHandler handler)
        {
            CommandManager.RequerySuggested += handler;
        }

        public static void Remove(EventHandler handler)
        {
            CommandManager.RequerySuggested -= handler;
        }
    }
}
