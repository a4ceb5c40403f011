/*
 * Defines a route-calculator exception that carries a Routing.ChartMode severity, a Routing.Rating
 * type, its own inner exception and an additional message. Only the three-argument constructor
 * fills these from arguments; the others set defaults.
 */
using System;
using System.Runtime.Serialization;

namespace LORVETRO.NorreDor.RouteCalculator
{
        [Serializable()]
        internal class RouteCalculatorException : System.Exception
        {
            public RouteCalculatorException(string message) :
                base(message)
            {
                AdditionalMessage = string.Empty;
                InnerException = null;
                Severity = Routing.ChartMode.Auto;
                Type = Routing.Rating.None;
            }
            public RouteCalculatorException(SerializationInfo info, StreamingContext context) :
                base(info, context)
            {
                AdditionalMessage = string.Empty;
                InnerException = null;
                Severity = Routing.ChartMode.Auto;
                Type = Routing.Rating.None;
            }
            /// <summary>
            /// The inner exception goes to the base class, so Exception.InnerException sees it,
            /// while this class's own InnerException property is set to null.
            /// </summary>
            public RouteCalculatorException(string message, System.Exception innerException) :
                base(message, innerException)
            {
                AdditionalMessage = string.Empty;
                InnerException = null;
                Severity = Routing.ChartMode.Auto;
                Type = Routing.Rating.None;
            }

            /// <summary>
            /// Calls the parameterless base constructor, so Message is the default text and the
            /// inner exception lives only in the hiding property.
            /// </summary>
            public RouteCalculatorException(Routing.ChartMode severity, System.Exception innerException,string additionalMessage)
            {
                Type = Routing.Rating.None;
                Severity = severity;
                InnerException = innerException;
                AdditionalMessage = additionalMessage;
            }

            public Routing.Rating Type { get; set; }

            public Routing.ChartMode Severity { get; set; }

            /// <summary>
            /// Hides Exception.InnerException with a settable property; code holding a base
            /// Exception reference reads the base value instead.
            /// </summary>
            public new System.Exception InnerException { get; set; }

            public string AdditionalMessage { get; set; }
        }

}
