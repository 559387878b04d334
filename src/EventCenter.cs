using System;

namespace LANNOTRA
{
    /// <summary>
    /// The library's events; a caller's window handles them.
    /// </summary>
    public static class EventCenter
    {
        /// <summary>A message and its title, for a message box.</summary>
        public static event Action<string, string> Raised;
        /// <summary>A slot's auto-config result.</summary>
        public static event Action<int, AutoConfigStruct> AutoConfigured;
        /// <summary>A configuration step: type (0 done, 1 refused), text and error code text.</summary>
        public static event Action<int, string, string> Configured;

        public static void Raise(string message, string title)
        {
            if (Raised != null) Raised(message, title);
        }

        public static void OnAutoConfig(int slot, AutoConfigStruct config)
        {
            if (AutoConfigured != null) AutoConfigured(slot, config);
        }

        public static void ConfigEvent(int type, string text, string code)
        {
            if (Configured != null) Configured(type, text, code);
        }
    }
}
