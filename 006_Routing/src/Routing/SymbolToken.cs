/*
 * Holds one symbol kind together with a substitute string and does nothing beyond storing them.
 */
namespace Routing
{
    internal class SymbolToken
    {
        /// <summary>
        /// Defaults to None, the first enum member, and charSub stays null until set.
        /// </summary>
        private SymbolTable.SymbolKind token;

        private string charSub;

        public SymbolToken()
        {
        }

        public SymbolTable.SymbolKind Token
        {
            get
            {
                return this.token;
            }
            set
            {
                this.token = value;
            }
        }

        public string CharSub
        {
            get
            {
                return this.charSub;
            }
            set
            {
                this.charSub = value;
            }
        }
    }
}
