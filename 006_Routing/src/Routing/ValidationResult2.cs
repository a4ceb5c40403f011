/*
 * Carries two validation flags; a new result starts invalid but with sufficient water depth until
 * a check changes them.
 */
namespace Routing
{
    public class ValidationResult2
    {
        #region properties

        public bool IsValid { get; set; }
        public bool HasSufficientWaterDepth { get; set; }
        
        #endregion

        #region Constructor

        public ValidationResult2()
        {
            IsValid = false;
            HasSufficientWaterDepth = true;
        }


        #endregion

    }
}
