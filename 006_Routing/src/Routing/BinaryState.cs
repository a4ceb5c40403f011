namespace Routing
{
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Holds an id that is valid only when it equals one
    /// </summary>
    internal class BinaryState
    {
        private readonly uint id;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryState"/> class.
        /// </summary>
        /// <param name="id">id value to validate</param>
        internal BinaryState(uint id)
        {
            this.id = id;
            // IsValid is fixed at construction from the id alone, so every id other than 1,
            // including 0, is reported invalid.
            this.IsValid = this.id == 1;
        }

        public uint Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the id is valid
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets the id as a string
        /// </summary>
        public string Name
        {
            get
            {
                // Only id 1 has its own resource string; every other id, valid or not, falls back
                // to the shared default string.
                switch (this.id)
                {
                    case 1:
                        return ResourceStrings.GetString(150532);
                    default:
                        return ResourceStrings.GetString(147408);
                }
            }
        }
    }
}
