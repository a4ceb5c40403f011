/*
 * Holds one validation result: a check number and message, plus optional context filled in by
 * whichever of four constructors is used. That context is a feature's key, long name and object
 * class, a point, or a vector name. Fields a constructor does not set keep their type's default
 * value. Setters are internal, so code in the same assembly can adjust a finding after creation.
 */
namespace Routing {
    internal class ValidationFinding {
        
        private Category2 mainFeatureLongName;
        
        private ColumnKey mainFeatureName;
        
        private GeoPoint3 point;
        
        private DiagnosticCode mainFeatureObjectClass;
        
        private ColumnKey mainVectorName;
        
        private string checkNumber;
        
        private string message;
        
        /// <summary>
        /// Only check number and message; all feature, point and vector fields stay at their
        /// defaults.
        /// </summary>
        public ValidationFinding(string checkNumber, string message) {
            this.CheckNumber = checkNumber;
            this.Message = message;
        }
        
        /// <summary>
        /// Copies key, long name and object class from the feature; Point and MainVectorName stay
        /// at their defaults.
        /// </summary>
        public ValidationFinding(string checkNumber, string message, Feature feature) {
            this.CheckNumber = checkNumber;
            this.Message = message;
            this.MainFeatureName = feature.Key;
            this.MainFeatureLongName = feature.LongName;
            this.MainFeatureObjectClass = feature.ObjectClass;
        }
        
        /// <summary>
        /// Sets the same three feature fields as the Feature overload, plus Point, from separate
        /// values instead of a feature.
        /// </summary>
        public ValidationFinding(string checkNumber, string message, ColumnKey featureName, Category2 featureLongName, GeoPoint3 point, DiagnosticCode objectClass) {
            this.CheckNumber = checkNumber;
            this.Message = message;
            this.MainFeatureName = featureName;
            this.MainFeatureLongName = featureLongName;
            this.MainFeatureObjectClass = objectClass;
            this.Point = point;
        }
        
        /// <summary>
        /// Only the vector name is added; feature fields and Point stay at their defaults.
        /// </summary>
        public ValidationFinding(string checkNumber, string message, ColumnKey vectorName) {
            this.CheckNumber = checkNumber;
            this.Message = message;
            this.MainVectorName = vectorName;
        }
        
        public string CheckNumber {
            get {
                return this.checkNumber;
            }
            internal set {
                this.checkNumber = value;
            }
        }
        
        public string Message {
            get {
                return this.message;
            }
            internal set {
                this.message = value;
            }
        }
        
        /// <summary>
        /// Holds the feature's Key value when built from a Feature.
        /// </summary>
        public ColumnKey MainFeatureName {
            get {
                return this.mainFeatureName;
            }
            internal set {
                this.mainFeatureName = value;
            }
        }
        
        public Category2 MainFeatureLongName {
            get {
                return this.mainFeatureLongName;
            }
            internal set {
                this.mainFeatureLongName = value;
            }
        }
        
        public GeoPoint3 Point {
            get {
                return this.point;
            }
            internal set {
                this.point = value;
            }
        }
        
        public DiagnosticCode MainFeatureObjectClass {
            get {
                return this.mainFeatureObjectClass;
            }
            internal set {
                this.mainFeatureObjectClass = value;
            }
        }
        
        /// <summary>
        /// Set only by the vector-name constructor or later through the internal setter.
        /// </summary>
        public ColumnKey MainVectorName {
            get {
                return this.mainVectorName;
            }
            internal set {
                this.mainVectorName = value;
            }
        }
    }
}
