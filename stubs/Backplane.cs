// Stand-in for the WinPAC backplane, a device these machines lack: a number of slots, the module in
// each, and the one slot whose module is put on the internal slot bus, COM1. A test or a run says
// what sits where with Install; the library's Platform asks it through SlotCount, HasModule, Select.
namespace Hardware
{
    public static class Backplane
    {
        static Module[] slots = new Module[0];
        static volatile int selected;
        static SerialLine bus;

        public static int SlotCount { get { return slots.Length; } }

        public static bool HasModule(int slot)
        {
            return slot >= 0 && slot < slots.Length && slots[slot] != null;
        }

        public static void Select(int slot)
        {
            selected = slot;
        }

        /// <summary>One entry a slot (null for an empty one); no entries is a PC without slots.</summary>
        public static void Install(params Module[] modules)
        {
            slots = modules;
            if (bus == null)
                bus = new SerialLine("COM1", line => HasModule(selected) ? slots[selected].Answer(line) : null);
        }
    }
}
