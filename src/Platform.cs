using System;
using System.Globalization;
using System.Reflection;

namespace LANNOTRA
{
    /// <summary>
    /// The program's folder and the controller's slots. The slots are asked of the backplane; a PC
    /// has none.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// The folder of the running program, without a trailing separator.
        /// </summary>
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        }

        public static int GetSlotCount()
        {
            return Hardware.Backplane.SlotCount;
        }

        /// <summary>
        /// 1 when a module sits in the slot, else 0.
        /// </summary>
        public static int IsSlot(int slot)
        {
            return Hardware.Backplane.HasModule(slot) ? 1 : 0;
        }

        /// <summary>
        /// Puts the slot's module on the slot bus.
        /// </summary>
        public static void ChangeToSlot(byte slot)
        {
            Hardware.Backplane.Select(slot);
        }
    }

    /// <summary>
    /// The platforms, as indexes into the platform name table of SaveSearchIOInfo.
    /// </summary>
    public static class RunPlatform
    {
        public const short WIN32 = 0;
        public const short WINPAC = 1;
        public const short XPE = 2;
        public const short CE_XPE = 3;
    }

    public static class Utility
    {
        public static SearchComportOption sOption = new SearchComportOption();
        /// <summary>
        /// When set, every DCON command and its reply go to the event log (config.ini [SYSTEM] log).
        /// </summary>
        public static bool LogProtocol;
        public static bool Debug;
        public static string Language = "English";

        /// <summary>
        /// A controller with slots is a WinPAC; anything else runs as a PC.
        /// </summary>
        public static short OSPlatform
        {
            get { return Platform.GetSlotCount() > 0 ? RunPlatform.WINPAC : RunPlatform.WIN32; }
        }

        /// <summary>
        /// A firmware text read as hex digits, dots left out: "A1.05" gives 0xA105; 0 if it is not hex.
        /// </summary>
        public static int ToFirmware(string firmware)
        {
            int value;
            int.TryParse(firmware.Replace(".", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
