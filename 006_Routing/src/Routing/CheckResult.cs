/*
 * Holds a check number paired with a message; both strings are set by the constructor and can
 * afterwards be changed only through the internal setters, so code outside the assembly sees them
 * as read-only.
 */
namespace Routing
{
    internal class CheckResult
    {
        private string checkNumber;

        private string message;

        /// <summary>
        /// Assigns through the properties rather than the fields, so any logic later added to the
        /// setters also runs on construction.
        /// </summary>
        public CheckResult(string checkNumber, string message)
        {
            CheckNumber = checkNumber;
            Message = message;
        }

        /// <summary>
        /// DDR number where message was seen
        /// </summary>
        public string CheckNumber
        {
            get
            {
                return checkNumber;
            }
            internal set
            {
                checkNumber = value;
            }
        }

        /// <summary>
        /// Warning message at the DDR level.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            internal set
            {
                message = value;
            }
        }
    }
}
