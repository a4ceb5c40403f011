using System;
using System.Runtime.Serialization;

namespace Zalvedor.Ucsx.ExchangeSet
{
    /// <summary>
    /// Exception thrown, when an error occured during the creation of an Exchange Set.
    /// </summary>
    [Serializable]
    class ExchangeSetCreationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetCreationException"/> class.
        /// </summary>
        public ExchangeSetCreationException()
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetCreationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public ExchangeSetCreationException(string message)
            : base(message)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetCreationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ExchangeSetCreationException(string message, Exception innerException)
            : base(message, innerException)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetCreationException"/> class.
        /// </summary>
        /// <param name="info">Serializationsinfo.</param>
        /// <param name="context">Streamingcontext.</param>
        protected ExchangeSetCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
