/*
 * Declares an interface for types that expose a BoundingBox2 envelope.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    interface IHasEnvelope
    {
        BoundingBox2 Envelope { get; }

    }
}
