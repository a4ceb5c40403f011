/*
 * Exception that only carries a message, passed to the base Exception.
 */
using System;

namespace LORVETRO.Propulsion
{
    [Serializable()]
    class PropulsionModuleException : Exception
    {
        public PropulsionModuleException(string message)
            :  base( message)
        {}
    }
}
