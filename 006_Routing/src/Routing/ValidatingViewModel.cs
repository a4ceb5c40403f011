/*
 * Holds one error report for a named validation target and sends change notifications so a bound
 * view can show the error. ApplyError ignores reports meant for other targets and only notifies
 * when the stored instance changes. PropertyChanged is written by hand over a private delegate
 * field that is updated by compare-and-swap.
 */
using System;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class ValidatingViewModel :
        System.ComponentModel.INotifyPropertyChanged
    {
        private ErrorReport error;
        private System.ComponentModel.PropertyChangedEventHandler
            propertyChanged;
        private string targetName;
        private SupportZipViewModel
            makeSupportEmailVM;

        public ValidatingViewModel()
        {
            // This sample data is for the WPF designer only. ApplyError is given the same resource
            // string as TargetName, so the target check accepts it and the sample error is stored.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(
                new System.Windows.DependencyObject()))
            {
                TargetName = ResourceStrings.
                    GetString(9914);

                System.Exception e = new System.Exception(
                    ResourceStrings.
                        GetString(9927));

                ApplyError(
                    ErrorReport.FromException(
                        ResourceStrings.
                        GetString(10209), e),
                    ResourceStrings.GetString(9914));
            }
        }

        public ValidatingViewModel(string name,
            LicenseManager licenseManager, WindowMessenger messenger)
        {
            TargetName = name;
            MakeSupportEmailVM = new SupportZipViewModel(licenseManager, messenger, false);
        }

        public bool HasError
        {
            get { return error != null; }
        }

        public string ErrorMessage
        {
            get
            {
                if (error == null)
                {
                    return string.Empty;
                }

                return error.Message;
            }
        }

        public string Origin
        {
            get
            {
                if (error == null)
                {
                    return string.Empty;
                }

                // The report's origin gets a resource suffix. With no error held the result is
                // empty, with no suffix.
                return error.Origin + ResourceStrings
                    .GetString(9898);
            }
        }

        public void ApplyError(ErrorReport report, string target)
        {
            // The report is accepted when target equals ErrorReport.AnyTarget or this TargetName,
            // ignoring case under the invariant culture. Target must not be null, because Equals
            // is called on it.
            if (!target.Equals(ErrorReport.AnyTarget, System.StringComparison.
                InvariantCultureIgnoreCase) &&
                !target.Equals(TargetName, System.StringComparison.
                InvariantCultureIgnoreCase))
            {
                return;
            }

            // Reports are compared by instance. For example, with no error held, ApplyError(r,
            // TargetName) stores r and raises three notifications, and repeating the same call
            // raises nothing. Passing null clears an error that is held and also notifies.
            if (!ReferenceEquals(report, error))
            {
                error = report;
                OnPropertyChanged(ResourceStrings.
            GetString(9703));
                OnPropertyChanged(ResourceStrings.
            GetString(9901));
                OnPropertyChanged(ResourceStrings.
            GetString(8448));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the field to a local first means a handler removed on another thread between
            // the check and the call cannot be invoked as null.
            var handler = propertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler previous;
                var current = propertyChanged;
                // Combine onto the value that was read, then store it only if the field still
                // holds that value. If another thread changed the field in between,
                // CompareExchange returns the newer delegate and the loop retries with it.
                do
                {
                    previous = current;
                    System.ComponentModel.PropertyChangedEventHandler combined = (System.ComponentModel.
                        PropertyChangedEventHandler) System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(
                        ref propertyChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                // Same retry loop as add, but using Delegate.Remove.
                System.ComponentModel.PropertyChangedEventHandler previous;
                var current = propertyChanged;
                do
                {
                    previous = current;
                    System.ComponentModel.PropertyChangedEventHandler combined =
                        (System.ComponentModel.PropertyChangedEventHandler) System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(
                        ref propertyChanged, combined, previous);
                }
                while (current != previous);
            }
        }

        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        internal string GetErrorText()
        {
            if (error == null)
            {
                return string.Empty;
            }

            // This gives the full ToString form of the report, whereas ErrorMessage gives only its
            // Message.
            return error.ToString();
        }

        public SupportZipViewModel MakeSupportEmailVM
        {
            get { return makeSupportEmailVM; }
            set { makeSupportEmailVM = value; }
        }
    }
}
