using System.Resources;

namespace Routing
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class RouteResources {
        private static ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal RouteResources() {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Routing.RouteResources", typeof(RouteResources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string SperryRouteSchema {
            get {
                return ResourceManager.GetString("SperryRouteSchema", resourceCulture);
            }
        }
    }
}
