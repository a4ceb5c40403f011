/*
 * Wraps an auxiliary engine, a fuel consumer or both as one selectable item, with a display name
 * and name-based equality. The name uses the fuel consumer first and falls back to the engine.
 * Equality holds when the names of either wrapped pair match. Both references are fixed at
 * construction.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public sealed class FuelConsumerProxy
    {
        public FuelConsumerProxy(AuxiliaryEngine auxiliaryEngine, FuelConsumer fuelConsumer)
        {
            AuxiliaryEngine = auxiliaryEngine;
            FuelConsumer = fuelConsumer;
        }

        public AuxiliaryEngine AuxiliaryEngine { get; }

        public FuelConsumer FuelConsumer { get; }

        public override string ToString()
        {
            return Name;
        }

        public string Name
        {
            get
            {
                // A consumer "Boiler" with level "Load" in "%" gives "Boiler (Load (%))"; an
                // engine "AE1" on its own gives "AE1 (Non-Fuel Oil Consumer)"; with neither, the
                // result is an empty string.
                return this.FuelConsumer == null ? (this.AuxiliaryEngine == null ? string.Empty : this.AuxiliaryEngine.Name + " (Non-Fuel Oil Consumer)") : this.FuelConsumer.Name + " (" + this.FuelConsumer.LevelName + " (" + this.FuelConsumer.LevelUnit + "))";
            }
        }

        /// <summary>
        /// Returns false for null, for objects that are not proxies, and for proxies that have no
        /// non-null pair with matching names.
        /// </summary>
        public override bool Equals(object obj)
        {
            FuelConsumerProxy fuelConsumerProxy = obj as FuelConsumerProxy;
            if (fuelConsumerProxy != null)
            {
                // Engine names are checked first, and a match there returns true even when the
                // fuel consumers differ; consumer names are compared only if that check fails.
                if (fuelConsumerProxy.AuxiliaryEngine != null && this.AuxiliaryEngine != null &&
                    fuelConsumerProxy.AuxiliaryEngine.Name == this.AuxiliaryEngine.Name)
                    return true;
                if (fuelConsumerProxy.FuelConsumer != null && this.FuelConsumer != null &&
                    fuelConsumerProxy.FuelConsumer.Name == this.FuelConsumer.Name)
                    return true;
            }

            return false;
        }

        private bool Equals(FuelConsumerProxy other)
        {
            return System.Collections.Generic.EqualityComparer<AuxiliaryEngine>.Default.Equals(this.AuxiliaryEngine, other.AuxiliaryEngine) && System.Collections.Generic.EqualityComparer<FuelConsumer>.Default.Equals(this.FuelConsumer, other.FuelConsumer);
        }

        /// <summary>
        /// Constant, because Equals matches on either the engine name or the consumer name, so no
        /// hash built from one name stays consistent with it.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
