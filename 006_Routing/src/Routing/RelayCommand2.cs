namespace Routing
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    #endregion

    /// <summary>
    /// A delegate command.
    /// </summary>
    public class RelayCommand2 : ICommand
    {
        /// <summary>
        /// The _action.
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// The _can execute.
        /// </summary>
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// The dispatcher the command was created on.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand2"/> class.
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        public RelayCommand2(Action action)
            : this(action, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand2"/> class.
        /// </summary>
        /// <param name="action">
        /// The execute.
        /// </param>
        /// <param name="canExecute">
        /// The can execute.
        /// </param>
        public RelayCommand2(Action action, Func<bool> canExecute)
        {
            // Neither delegate is null-checked; a null action throws only when Execute runs.
            this._action = action;
            this._canExecute = canExecute;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// The can execute changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The can execute.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled.
            return this._canExecute == null || this._canExecute();
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        public void Execute(object parameter)
        {
            this._action();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Raises the can execute changed event on the dispatcher.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Runs synchronously on the creator's dispatcher, so WPF listeners that re-query
                // CanExecute run on the UI thread.
                this._dispatcher.Invoke(CanExecuteChanged, new object[] { this, EventArgs.Empty });
            }
        }

        #endregion

    }
}
