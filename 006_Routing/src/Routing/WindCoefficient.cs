/*
 * Holds one drag-coefficient curve against wind direction, tagged with a height and an area
 * factor. A cubic interpolator is filled from the direction samples. BuildInterpolator needs Point
 * to be set first, and every call passes all the samples to the interpolator again.
 */
using System.Collections.Generic;
using LORVETRO.Calculations;

namespace Routing {
    internal class WindCoefficient {
        private double height;

        private double areaFactor;

        private List<WindCoefficientModel> point;
        private CubicInterpolator mInterpolator = new CubicInterpolator();

        public WindCoefficient() {
        }

        public double Height {
            get {
                return height;
            }
            set {
                height = value;
            }
        }

        public double AreaFactor {
            get {
                return areaFactor;
            }
            set {
                areaFactor = value;
            }
        }

        public List<WindCoefficientModel> Point {
            get {
                return point;
            }
            set {
                point = value;
            }
        }

        internal CubicInterpolator Interpolator {
            get {
                return mInterpolator;
            }
            set {
                mInterpolator = value;
            }
        }

        /// <summary>
        /// Each sample becomes a Point built from Dir and then Cx. The samples are added in the
        /// current list order.
        /// </summary>
        internal void BuildInterpolator() {
            Point.ForEach(p => Interpolator.AddOffset(new LORVETRO.Calculations.Point(p.Dir, p.Cx)));
        }
    }
}
