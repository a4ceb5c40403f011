using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// Something that fetches a text token (an activation code or session key) on request.
    /// </summary>
    internal abstract class TextSource
    {
        public abstract Task<TextResult> RunAsync();
    }
}
