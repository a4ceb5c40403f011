/*
 * Four tiers numbered 1 to 4; default(Priority) is 0, which names no member.
 */
namespace Routing
{
    enum Priority
    {
        Tier1 = 1,
        Tier2 = 2,
        Tier3 = 3,
        Tier4 = 4,
    }
}
