/*
 * Answers depth queries from a GridStore grid, and a flag can switch the lookup off. GetDepth asks
 * the store for an interpolated value and flips its sign. When the store yields NaN or infinity,
 * it uses a fixed 10 instead. Clone and CopyFrom share one store instance rather than copying grid
 * data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Routing;

namespace LORVETRO.NorreDor.Bathymetry
{
    [Serializable]
    public class BathymetryDataFacade : ICloneable
    {
        private const float DefaultBathymetry = 10f;

        public BathymetryDataFacade()
        {
            UsingBathymetryDataProvider = true;
            BathymetryStorage = new GridStore();
        }

        /// <summary>
        /// No GridStore is created here, so BathymetryStorage must be assigned before Load or
        /// before an enabled GetDepth call.
        /// </summary>
        public BathymetryDataFacade(bool usebathymetry)
        {
            UsingBathymetryDataProvider = usebathymetry;
        }

        /// <summary>
        /// Only the flag is written by XML serialization; grid data is not.
        /// </summary>
        [XmlIgnore]
        public GridStore BathymetryStorage { get; set; }

        public bool UsingBathymetryDataProvider { get; set; }

        public void Load(string fileName)
        {
            BathymetryStorage.Load(fileName);
        }

        public void Load(Stream stream)
        {
            BathymetryStorage.Load(stream);
        }

        public double GetDepth(Coordinate position)
        {
            double bathymetry = 0;

            if (UsingBathymetryDataProvider)
            {
                float value = BathymetryStorage.InterpolateAt(position);

                // For example, an interpolated -25 gives 25 and NaN gives -10; with the flag off
                // the result stays 0.
                bathymetry = float.IsNaN(value) || float.IsInfinity(value) ? -DefaultBathymetry : -value;
            }

            return bathymetry;
        }

        public void CopyFrom(BathymetryDataFacade value)
        {
            // The same GridStore reference is shared, so loading through either instance affects
            // both.
            BathymetryStorage = value.BathymetryStorage;
            UsingBathymetryDataProvider = value.UsingBathymetryDataProvider;
        }

        public object Clone()
        {
            BathymetryDataFacade bathymetryDataFacade = new BathymetryDataFacade();
            bathymetryDataFacade.CopyFrom(this);
            return bathymetryDataFacade;
        }
    }
}
