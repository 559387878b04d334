// The example: a caller on a WinPAC starts the library and runs a slot auto-config file. The
// stand-in backplane (stubs/) holds an 87017 in slot 0 and an 87017Z in slot 1; slots 2 and 3 are
// empty.
using System;
using Hardware;
using LANNOTRA;

class Program
{
    static int Main(string[] args)
    {
        Backplane.Install(new Module("87017", 8), new Module("87017Z", 20), null, null);
        EventCenter.Raised += (message, title) => Console.WriteLine("Event: " + title + ": " + message);
        EventCenter.AutoConfigured += (slot, result) => Console.WriteLine("Slot " + slot + ": configured "
            + result.ConfigID + ", found " + result.ScanedID + ", slot status " + result.SlotStatus
            + ", command statuses " + String.Join(" ", result.CmdExecuteStatus));
        Document.Init();
        string file = args.Length > 0 ? args[0] : "autoConfig.ini";
        bool done = Document.LoadAutoConfigCmd(file);
        Console.WriteLine("LoadAutoConfigCmd(" + file + "): " + done);
        return done ? 0 : 1;
    }
}
