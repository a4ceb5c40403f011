/*
 * Holds one SymbolSubstituter.SymbolToken paired with a string through two plain get/set
 * properties, with no validation or link between the two values.
 */
namespace Routing
{
    internal class SubstitutionRule
    {
        private SymbolSubstituter.SymbolToken token;
        /// <summary>
        /// Stays null until the setter runs.
        /// </summary>
        private string charSub;

        public SymbolSubstituter.SymbolToken Token
        {
            get
            {
                return token;
            }

            set
            {
                token = value;
            }
        }

        public string CharSub
        {
            get
            {
                return charSub;
            }

            set
            {
                charSub = value;
            }
        }
    }
}
