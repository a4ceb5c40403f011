/*
 * Two-state option enum; Disabled, at zero, is the default value.
 */
namespace Routing
{
    public enum OptionState
    {
        Disabled = 0,
        Enabled = 1,
    }
}
