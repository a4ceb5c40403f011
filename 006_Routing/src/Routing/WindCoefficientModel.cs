/*
 * One sample of a direction-to-coefficient curve. It holds an integer direction and its
 * coefficient, both plain settable properties with no checks.
 */
namespace Routing {
    internal class WindCoefficientModel {
        private int dir;

        private double cx;

        public WindCoefficientModel() {
        }

        public int Dir {
            get {
                return dir;
            }
            set {
                dir = value;
            }
        }

        public double Cx {
            get {
                return cx;
            }
            set {
                cx = value;
            }
        }
    }
}
