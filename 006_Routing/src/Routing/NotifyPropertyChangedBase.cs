namespace Routing
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The notify property changed base.
    /// </summary>
    [ComVisible(false)]
    internal class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        #region Public Events

        /// <summary>
        /// The property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// The on property changed.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler is null)
            {
                return;
            }

            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The set property.
        /// </summary>
        /// <param name="field">
        /// The field.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            // object.Equals means no event is raised when the value is unchanged; value types are
            // boxed for the comparison.
            if (!object.Equals(field, newValue))
            {
                field = newValue;
                // The field is assigned before notifying so handlers read the new value.
                this.OnPropertyChanged(propertyName);

                return true;
            }

            return false;
        }

        #endregion
    }
}
