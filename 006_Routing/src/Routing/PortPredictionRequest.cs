/*
 * DeviceInfo that holds a Length2 prediction and a PortState, both settable freely with no
 * validation.
 */
using OBBEBEX.Enums;
namespace Routing
{
    public class PortPredictionRequest : DeviceInfo
    {
        private Length2 prediction;

        private PortState portState;

        /// <summary>
        /// The same resource string is passed for both of the last two base constructor arguments.
        /// </summary>
        public PortPredictionRequest(string name, string description) : base(name, description, ResourceStrings.GetString(63226), ResourceStrings.GetString(63226))
        {
        }

        public Length2 Prediction
        {
            get
            {
                return prediction;
            }
            set
            {
                prediction = value;
            }
        }
        public PortState PortState
        {
            get
            {
                return portState;
            }
            set
            {
                portState = value;
            }
        }
    }
}
