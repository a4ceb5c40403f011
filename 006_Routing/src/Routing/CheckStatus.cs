/*
 * Wraps an unsigned status code and treats only code 1 as valid; the validity flag and the
 * resource-string key are both derived from that single test.
 */
namespace Routing {
    using System.Text;
    
    
    internal class CheckStatus {
        
        private bool isValid;
        
        private readonly uint code;
        
        internal CheckStatus(uint code) {
            this.code = code;
            // Set once here through the private setter, and the code is readonly, so IsValid can
            // never disagree with Code after construction.
            this.IsValid = (this.code == 1);
        }
        
        public uint Code {
            get {
                return this.code;
            }
        }
        
        public bool IsValid {
            get {
                return this.isValid;
            }
            private set {
                this.isValid = value;
            }
        }
        
        public string Key {
            get {
                uint current = this.code;
                // Every code other than 1, including 0, takes the second string, matching IsValid
                // being false.
                if ((current == 1)) {
                    return ResourceStrings.GetString(155342);
                }
                else {
                    return ResourceStrings.GetString(147408);
                }
            }
        }
    }
}
