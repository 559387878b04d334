using System;
using System.Collections.Generic;

namespace LANNOTRA
{
    public static partial class OffLineIO
    {
        public const short SLOTOK = AutoConfig.SLOTOK;
        public const short SLOTWRONGID = AutoConfig.SLOTWRONGID;
        public const short SLOTLOSTIO = AutoConfig.SLOTLOSTIO;
        public const short SLOTCMDFAIL = AutoConfig.SLOTCMDFAIL;
        public const short SLOTCMDFORMATERR = AutoConfig.SLOTCMDFORMATERR;
        public const short SLOTINITFAIL = 6;
        public const short SLOTADDRESSERR = 7;
        public const short PROTOCOLNOTSUPPORT = 8;

        public const short CMDOK = AutoConfig.CMDOK;
        public const short CMDNOEXECUTE = AutoConfig.CMDNOEXECUTE;
        public const short CMDFAILED = AutoConfig.CMDFAILED;
        public const short CMDNORESPONSE = AutoConfig.CMDNORESPONSE;
        public const short CMDNOTSUPPORT = AutoConfig.CMDNOTSUPPORT;

        const int slotMax = 8;

        /// <summary>
        /// Per slot: the configuration commands in the stored form, their titles, and the module ID
        /// they belong to.
        /// </summary>
        public static List<string>[] AutoConfigCmd = NewLists();
        public static List<string>[] AutoConfigTitle = NewLists();
        public static string[] slotID = new string[slotMax];
        /// <summary>
        /// Set for a remote module whose commands come from its default file oldPath + oldFile.
        /// </summary>
        public static bool useDefaultINI;
        public static string oldPath = String.Empty;
        public static string oldFile = String.Empty;
        /// <summary>
        /// The [COMMENTS] lines that SaveSlotConfig writes.
        /// </summary>
        public static List<string> INIComment = new List<string>();

        static List<string>[] NewLists()
        {
            List<string>[] lists = new List<string>[slotMax];
            for (int i = 0; i < slotMax; i++) lists[i] = new List<string>();
            return lists;
        }

        /// <summary>
        /// Fills titles and commands with the module's table from its definition file
        /// (section COMMANDS): the TOTAL general entries Tnn/Cnn, then one CHANNEL_TITLE/CHANNEL_CMD
        /// entry per input channel (io.module.aiCh; {0} is the channel). A remote module with
        /// useDefaultINI takes its commands from the saved default file when there is one. False,
        /// with an event, when the module has no table.
        /// </summary>
        public static bool LoadAutoConfigInfo(CIO io, List<string> titles, List<string> commands)
        {
            string english = String.Empty;
            INI ini = new INI(Document.modulePath + io.module.ID + ".ini", false);
            ini.ReadINI("COMMANDS", "TOTAL", "0", ref english);
            int total = Convert.ToInt32(english);
            if (total == 0)
            {
                EventCenter.Raise("No configuration commands for " + io.module.ID, "Not Supported Module " + io.module.ID);
                return false;
            }
            for (int i = 0; i < total; i++)
            {
                ini.ReadINI("COMMANDS", "T" + String.Format("{0:00}", i), "", ref english);
                titles.Add(english);
                ini.ReadINI("COMMANDS", "C" + String.Format("{0:00}", i), "", ref english);
                commands.Add(english);
            }
            string channelTitle = String.Empty, channelCmd = String.Empty;
            ini.ReadINI("COMMANDS", "CHANNEL_TITLE", "", ref channelTitle);
            ini.ReadINI("COMMANDS", "CHANNEL_CMD", "", ref channelCmd);
            for (int ch = 0; ch < io.module.aiCh; ch++)
            {
                titles.Add(String.Format(channelTitle, ch));
                commands.Add(String.Format(channelCmd, ch));
            }
            if (io.isRemote && useDefaultINI && FileUtil.IsFileExist(oldPath + oldFile))
            {
                bool inSection = false;
                commands.Clear();
                foreach (string line in new Log(oldPath, oldFile).ReadAll(-1, ',', 0, false))
                {
                    if (inSection && line.StartsWith("C")) commands.Add(line.Split('=')[1]);
                    if (line.StartsWith("[R0_")) inSection = true;
                }
            }
            return true;
        }

        /// <summary>
        /// The comment line for a command: its title and the command as it is sent.
        /// </summary>
        public static string GetOffLineCmdComments(CIO io, string title, string cmd)
        {
            return title + "=" + Convert.ToChar(Convert.ToInt16(cmd.Substring(0, 2), 16)).ToString() +
                String.Format("{0:X2}", io.netAddress) + cmd.Substring(2, cmd.Length - 5);
        }
    }
}
