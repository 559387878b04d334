using System;
using System.Collections.Generic;

namespace LANNOTRA
{
    /// <summary>
    /// The statuses of a slot and of its commands; OffLineIO's constants of the same names point here.
    /// </summary>
    public static class AutoConfig
    {
        public const short SLOTOK = 0;
        public const short SLOTEMPTY = 1;
        public const short SLOTWRONGID = 2;
        public const short SLOTLOSTIO = 3;
        public const short SLOTCMDFAIL = 4;
        public const short SLOTCMDFORMATERR = 5;

        public const short CMDOK = 0;
        public const short CMDNOEXECUTE = 1;
        public const short CMDFAILED = 2;
        public const short CMDNORESPONSE = 3;
        public const short CMDNOTSUPPORT = 4;
        public const short CMDCHECKSUMERROR = 5;
    }

    /// <summary>
    /// One slot's auto-config: the configured ID and commands, what was sent and received, and the
    /// statuses (SlotStatus -1 until a check sets it).
    /// </summary>
    public class AutoConfigStruct
    {
        public short SlotStatus = -1;
        public string ConfigID = String.Empty;
        public string ScanedID = String.Empty;
        public List<string> ConfigCmd = new List<string>();
        public List<string> CmdType = new List<string>();
        public List<string> DebugCmd = new List<string>();
        public List<string> DebugRec = new List<string>();
        public List<short> CmdExecuteStatus = new List<short>();
        public List<string> ConfigDescrName = new List<string>();
        public List<string> ConfigDescr = new List<string>();
    }
}
