/*
 * Twenty-two consecutive slots numbered 0 to 21, with no gaps. Slot0, at zero, is the default
 * value, and no member marks an undefined slot.
 */
namespace Routing
{
    enum TimeSlot
    {
        Slot0 = 0,
        Slot1 = 1,
        Slot2 = 2,
        Slot3 = 3,
        Slot4 = 4,
        Slot5 = 5,
        Slot6 = 6,
        Slot7 = 7,
        Slot8 = 8,
        Slot9 = 9,
        Slot10 = 10,
        Slot11 = 11,
        Slot12 = 12,
        Slot13 = 13,
        Slot14 = 14,
        Slot15 = 15,
        Slot16 = 16,
        Slot17 = 17,
        Slot18 = 18,
        Slot19 = 19,
        Slot20 = 20,
        Slot21 = 21,
    }
}
