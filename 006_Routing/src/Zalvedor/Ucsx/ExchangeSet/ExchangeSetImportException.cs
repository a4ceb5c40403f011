using System;
using System.Runtime.Serialization;

namespace Zalvedor.Ucsx.ExchangeSet
{
    /// <summary>
    /// Exception thrown, when an error occured during the import of an Exchange Set.
    /// </summary>
    [Serializable]
    class ExchangeSetImportException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetImportException"/> class.
        /// </summary>
        public ExchangeSetImportException()
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetImportException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public ExchangeSetImportException(string message)
            : base(message)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetImportException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ExchangeSetImportException(string message, Exception innerException)
            : base(message, innerException)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeSetImportException"/> class.
        /// </summary>
        /// <param name="info">Serializationsinfo.</param>
        /// <param name="context">Streamingcontext.</param>
        protected ExchangeSetImportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
