namespace Routing
{
    #region Using Directives

    using System;
    using System.Windows;
    using System.Windows.Input;

    #endregion

    /// <summary>
    /// The busy cursor.
    /// </summary>
    internal class BusyCursor : IDisposable
    {
        #region Fields

        /// <summary>
        /// The _previous_cursor.
        /// </summary>
        private readonly Cursor _previousCursor;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BusyCursor"/> class. 
        /// </summary>
        public BusyCursor()
        {
            // Saving the old override allows nesting; disposing restores the outer cursor, null
            // meaning no override.
            this._previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Use in a using block so the cursor is restored even when the work throws.
            Mouse.OverrideCursor = this._previousCursor;
        }

        #endregion
    }
}
