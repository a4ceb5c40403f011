using System;

namespace Routing
{
    /// <summary>
    /// The command of an update step: Remove keeps the whole element, Attributes applies the
    /// element's attributes.
    /// </summary>
    internal class StepOperation
    {
        private readonly string m_command;

        public StepOperation(string command)
        {
            m_command = command;
        }

        public bool Remove
        {
            get { return string.Equals(m_command, nameof(Remove), StringComparison.OrdinalIgnoreCase); }
        }

        public bool Attributes
        {
            get { return string.Equals(m_command, nameof(Attributes), StringComparison.OrdinalIgnoreCase); }
        }

        public override string ToString()
        {
            return m_command;
        }
    }
}
