/*
 * Sea state levels 0 to 7, plus Undefined at 254, outside that range.
 */
namespace Routing
{
    enum SeaState
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Undefined = 254,
    }
}
