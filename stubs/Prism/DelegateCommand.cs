// Stand-in for Prism's DelegateCommand<T> (Prism is not served): only what CysaDex calls.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// An ICommand that hands its parameter to a delegate.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public DelegateCommand(Action<T> executeMethod)
        {
            m_execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>
        /// The command can always execute, so this is never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute((T)parameter);
        }
    }
}
