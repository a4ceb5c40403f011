/*
 * An exception that carries a string key and, optionally, the ColumnKey of the record it concerns,
 * and both can be set only through its constructors.
 */
using System;

namespace Routing
{
    class RecordException2 : Exception
    {
        private string exceptionKey;
        private ColumnKey recordName;
        /// <summary>
        /// The message defaults to an empty string rather than null.
        /// </summary>
        public RecordException2(string key, string message = "") : base(message)
        {
            ExceptionKey = key;
        }
        public RecordException2(string key, ColumnKey record, string message = "") : base(message)
        {
            ExceptionKey = key;
            RecordName = record;
        }
        public string ExceptionKey
        {
            get
            {
                return exceptionKey;
            }
            private set
            {
                exceptionKey = value;
            }
        }
        public ColumnKey RecordName
        {
            get
            {
                return recordName;
            }
            private set
            {
                recordName = value;
            }
        }
        /// <summary>
        /// Includes base.ToString(), so the exception type, the message and any stack trace follow
        /// the key and the record.
        /// </summary>
        public override string ToString()
        {
            if (RecordName == null)
            {
                return "Key: " + ExceptionKey + ". Exception: " + base.ToString();
            }
            return "Key: " + ExceptionKey + ". For CDFT: " + RecordName.ToString() + ". Exception: " + base.ToString();
        }
        /// <summary>
        /// Uses the same prefix as ToString but ends with the message alone, without the type name
        /// or the stack trace.
        /// </summary>
        public string GetFullMessage()
        {
            if (RecordName == null)
            {
                return "Key: " + ExceptionKey + ". Exception: " + base.Message;
            }
            return "Key: " + ExceptionKey + ". For CDFT: " + RecordName.ToString() + ". Exception: " + base.Message;
        }
    }
}
