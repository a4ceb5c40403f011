/*
 * Wraps a ServiceOption model for data binding. Each settable property reads and writes the
 * wrapped object directly, and it raises PropertyChanged only when the new value differs.
 * IsDefault and State are read-only, and they are refreshed by notifications raised from the Open
 * and OpenByDefault setters.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Routing
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped model, set once in the constructor. Every property reads and writes through
        /// it and keeps no copy of its own.
        /// </summary>
        ServiceOption modelData;
        public ItemViewModel(ServiceOption data)
        {
            this.modelData = data;
        }

        public string ShortCode
        {
            get => this.modelData.ShortCode;
            set
            {
                if (value != modelData.ShortCode)
                {
                    modelData.ShortCode = value;
                    Notify(nameof(ShortCode));
                }
            }
        }
        public string Name
        {
            get => this.modelData.Name;
            set
            {
                if (value != modelData.Name)
                {
                    modelData.Name = value;
                    Notify(nameof(Name));
                }
            }
        }

        public bool Open
        {
            get => this.modelData.Open;
            set
            {
                if (value != modelData.Open)
                {
                    modelData.Open = value;
                    Notify(nameof(Open));
                    // A change to Open also raises IsDefault and State, because these read-only
                    // properties have no setter of their own to announce a new model value.
                    Notify(nameof(IsDefault));
                    Notify(nameof(State));
                }
            }
        }

        public bool OpenByDefault
        {
            get => this.modelData.OpenByDefault;
            set
            {
                if (value != modelData.OpenByDefault)
                {
                    modelData.OpenByDefault = value;
                    Notify(nameof(OpenByDefault));
                    Notify(nameof(State));
                }
            }
        }

        public bool IsDefault
        {
            get => this.modelData.isDefault;
        }

        public string State
        {
            get => this.modelData.defaultText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void Notify(string what)
        {
            // The handler is copied into a local first, so a subscriber that detaches between the
            // null check and the call cannot leave a null delegate to invoke. With no subscribers,
            // nothing is raised.
            PropertyChangedEventHandler ph = PropertyChanged;
            if (ph is null)
            {
                return;
            }
            ph(this, new PropertyChangedEventArgs(what));
        }


    }
}
