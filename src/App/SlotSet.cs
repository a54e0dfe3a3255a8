/*
 * Groups five public SlotData fields in a struct, so assigning a SlotSet copies all five.
 */
namespace App
{
    public struct SlotSet
    {
        public SlotData Primary;
        public SlotData Secondary;
        public SlotData Tertiary;
        public SlotData Quaternary;
        public SlotData Quinary;
    }
}
