/*
 * Saves, reloads and replays configuration command lists for I/O modules, sending each stored
 * command over a serial port with doDCONCmd and checking the reply. The static AutoConfigTitle and
 * AutoConfigCmd lists are indexed by slot and kept in step by position, and slotID records which
 * module ID each slot's lists were loaded for. GetOffLineIO, UpdateConfigCmd and
 * GetOfflineIOFromFile fill these lists, and GetCmd, SetCmd and UpdateCmd edit single entries.
 * SaveSlotConfig writes them out as an INI file with a section header, an ID line, a hexadecimal
 * TOTAL line and Cxx lines. Config replays such a file on a local slot, and RemoteConfig replays
 * slot 0's list to a remote module.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using LANNOTRA.TextComponent;

namespace LANNOTRA
{
    /// <summary>
    /// Class for Offline configuration used by WinPAC, ViewPAC, XPAC
    /// </summary>
    public static partial class OffLineIO
    {
        /// <summary>
        /// Native library name used by the DllImport on StartConfig; the platform loader resolves
        /// it on the first call.
        /// </summary>
        private const string lib = "autoConfig.dll";      
        /// <summary>
        /// From auto-config DLL.
        /// To offline configuration on target slot
        /// </summary>
        /// <param name="iniFile"> in, iniFile wit full path</param>
        /// <param name="slot"> in, Slot of IO module</param>
        /// <param name="slotCmdCnt">out, Config command sending to module</param>
        /// <param name="slotCmdStatus">out, Status of command</param>
        /// <returns> retrun =0, offline config successfully ,return nonzero, offline fail</returns>  
        [DllImport(OffLineIO.lib, EntryPoint = "StartConfig")]
        private static extern short StartConfig(byte[] iniFile, int slot, ref short slotCmdCnt, short[] slotCmdStatus);    

        /// <summary>
        /// Offline configuration on target slot
        /// </summary>     
        /// <param name="port">Used Com Port</param>  
        /// <param name="id">module ID</param>
        /// <param name="slot">Slot of IO module</param>
        /// <param name="path">Save path of INI file</param>
        /// <param name="file">File name of INI file</param>
        /// <param name="cmdCnt">Config command sending to module</param> 
        /// <param name="cmdStatus">out, Status of command</param>
        /// <returns>offline configured OK or not,  0 -- Successful ; otherwise error condition</returns>      
        public static short Config(short port, string id, string path, string file,
            byte slot, ref short cmdCnt, ref short[] cmdStatus)
        {
            // Holds the latest failure code. Later failures overwrite earlier ones and the loop
            // keeps going, so the caller sees the last failure, or 0 when none was recorded.
            short cmdErr = 0;
            short errCode = 0;
            // Reused as the reply buffer for every doDCONCmd call below.
            string modID = string.Empty;
            short iport = 0;

            Log TXTINI = new Log(path, file);
            List<string> allINI = TXTINI.ReadAll(-1, ',', 0, false);
            List<string> slotINI = new List<string>();
            bool ret = false;

            // Once the "[SlotN]" header is seen, ret stays true, so slotINI gets the header and
            // every line after it to the end of the file. Index 0 is the header, 1 the ID= line, 2
            // the TOTAL= line and 3 onward the Cxx= commands, the layout SaveSlotConfig writes.
            // The match is exact: slot 2 needs "[Slot2]".
            foreach (string content in allINI)
            {
                if (content == "[Slot" + slot.ToString() + "]")
                    ret = true;

                if (ret)
                    slotINI.Add(content);
            }

            // No matching header: the method returns before the port is opened.
            if (!ret)            
                return SLOTADDRESSERR;                        

            // Local-slot descriptor with address 0, a timeout of 500 and one retry; doDCONCmd uses
            // it for every command below.
            CIO IO = new CIO();
            IO.slotLocate = slot;
            IO.usePort = port;
            IO.netAddress = 0;
            IO.useInterface = 0;
            IO.useProtocol = 0;
            IO.useTimeout = 500;
            IO.retry = 1;
            IO.delayTime = 0;
            // Opened at 115200 baud, 8 data bits, parity code 0 and 1 stop bit. Every return after
            // this point closes the port first.
            IOAPI.uart_Open(port, 115200, 8, 0, 1);

            if (Platform.IsSlot(slot) == 1)
            {
                Platform.ChangeToSlot(slot);

                CmdDebug str = new CmdDebug("GetModuleName");
                // Queries the module name at address 00. A non-zero result means no usable reply
                // and ends the run with SLOTINITFAIL.
                if (IOAPI.doDCONCmd(IO, str, ref iport, "$00M", ref modID, ref cmdErr) != 0)
                {
                    IOAPI.uart_Close(port);
                    return SLOTINITFAIL;
                }

                // The first three reply characters are skipped before the comparison, so a reply
                // "!01ABC" compares as "ABC".
                if (modID.Substring(3) == id)
                {
                    // More than three lines means at least one Cxx entry follows the header, ID
                    // and TOTAL lines. Otherwise nothing is sent and errCode, still 0, is
                    // returned.
                    if (slotINI.Count > 3)
                    {
                        string[] tmp = slotINI[1].Split('=');

                        if (tmp.Length == 2)
                        {
                            // The file's ID line must match id as well as the module reply does;
                            // on a mismatch nothing is sent.
                            if (tmp[1] == id)
                            {
                                string[] tmp1 = slotINI[2].Split('=');
                                // TOTAL is hexadecimal, as SaveSlotConfig writes it, so "TOTAL=C"
                                // gives 12. cmdStatus gets one entry per listed command.
                                cmdCnt = System.Convert.ToInt16(tmp1[1], 16);
                                cmdStatus = new short[cmdCnt];
                                int i = 0;
                                int j = 0;

                                // j indexes slotINI, so command k is at j = k + 3 and its status
                                // at k. The bound is re-read on each pass, so a lowered cmdCnt and
                                // the jumps made after read and delay commands take effect at
                                // once.
                                for (j = 3; (j) < (cmdCnt + 3); j++)
                                {
                                    i = j;
                                    modID = string.Empty;
                                    string[] line = slotINI[i].Split('=');
                                    string cmd = string.Empty;
                                    string timeoutParam = string.Empty;
                                    string cmdbak = line[1];

                                    // Checked only for the first command. For IDs starting "7080"
                                    // or equal to "87082" whose first command has "51" at
                                    // characters 4-5, only four commands run. cmdStatus keeps the
                                    // TOTAL size, but the caller's cmdCnt becomes 4.
                                    if (i == 3)
                                    {
                                        if ((id.Substring(0, 4) == "7080") || (id == "87082"))
                                        {
                                            if (cmdbak.Substring(4, 2) == "51")
                                                cmdCnt = 4; // for sync delay using command "$AA5" DCON command set
                                        }
                                    }

                                    // A stored command is two hex digits for the leading
                                    // character, a middle part, two hex digits for the expected
                                    // first reply character and a one-character mode flag. For
                                    // "2401M21W" the reply must start with '!' (0x21) and the flag
                                    // is "W".
                                    cmd = System.Convert.ToChar(System.Convert.ToInt16(cmdbak.Substring(cmdbak.Length - 3, 2), 16)).ToString();
                                    timeoutParam = cmdbak.Substring(cmdbak.Length - 1, 1);

                                    // The sent string is the leading character, address "00", then
                                    // the middle part; Substring(2, Length - 5) drops the first
                                    // two and last three characters. "2401M21W" becomes "$0001M".
                                    string newCmdStr = System.Convert.ToChar(System.Convert.ToInt16(cmdbak.Substring(0, 2), 16)).ToString() +
                                        "00" + cmdbak.Substring(2, cmdbak.Length - 5);
                                    CmdDebug dbg = new CmdDebug("Slot_" + slot.ToString() + "_Cmd_" + (i - 3).ToString() + "_" + newCmdStr);
                                    try
                                    {
                                        // The status stays "not executed" until the reply has been
                                        // judged.
                                        cmdStatus[i - 3] = CMDNOEXECUTE;

                                        // Flag "P" marks a power-on delay command, and its debug
                                        // record gets cmdType -1 before sending.
                                        if (timeoutParam == "P")        // power on delay command
                                            dbg.cmdType = -1;

                                        if (IOAPI.doDCONCmd(IO, dbg, ref iport, newCmdStr, ref modID, ref cmdErr) == 0)
                                        {
                                            // A reply starting with '?' gives CMDFAILED and
                                            // SLOTCMDFAIL. Any other first character that differs
                                            // from the expected one gives CMDNOTSUPPORT and
                                            // SLOTCMDFORMATERR.
                                            if (modID.Substring(0, 1) == "?")                   // command fail
                                            {
                                                 errCode = SLOTCMDFAIL;
                                                cmdStatus[i-3] = CMDFAILED;
                                            }
                                            else if (modID.Substring(0, 1) != cmd)              // command format error
                                            {
                                                 errCode = SLOTCMDFORMATERR;
                                                cmdStatus[i - 3] = CMDNOTSUPPORT;
                                            }
                                            else
                                            {
                                                 cmdStatus[i - 3] = CMDOK;
                                                // Read command: the reply after its first three
                                                // characters is compared with the middle part of the
                                                // next entry. On a match the next four entries are
                                                // marked OK and skipped, so they are not sent.
                                                // Otherwise only the next entry is marked OK and
                                                // skipped. If those entries run past the list, the
                                                // index error is caught below and the run returns
                                                // SLOTCMDFAIL.
                                                if (timeoutParam == "R")            // read command
                                                {
                                                    string[] linenew = slotINI[i + 1].Split('=');
                                                    if (modID.Substring(3) == linenew[1].Substring(2, linenew[1].Length - 5))
                                                    {
                                                        cmdStatus[i - 3 + 1] = CMDOK;
                                                        cmdStatus[i - 3 + 2] = CMDOK;
                                                        cmdStatus[i - 3 + 3] = CMDOK;
                                                        cmdStatus[i - 3 + 4] = CMDOK;
                                                        j = j + 4;
                                                    }
                                                    else
                                                    {
                                                        cmdStatus[i - 3 + 1] = CMDOK;
                                                        j = j + 1;
                                                    }
                                                }
                                                else if (timeoutParam == "P")       // power on delay command
                                                {
                                                    // A delay command that got a good reply marks the
                                                    // next two entries OK and skips them without
                                                    // sending.
                                                    cmdStatus[i - 3 + 1] = CMDOK;
                                                    cmdStatus[i - 3 + 2] = CMDOK;
                                                     j = j + 2;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No usable reply: a delay command only gets
                                            // CMDNORESPONSE, while any other command also sets
                                            // errCode to SLOTCMDFAIL.
                                            if (timeoutParam != "P")                        // not power on delay
                                            {
                                                errCode = SLOTCMDFAIL;
                                                cmdStatus[i - 3] = CMDNORESPONSE;
                                            }
                                            else
                                            {
                                                cmdStatus[i - 3] = CMDNORESPONSE;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {                                       
                                        // The port is closed after an exception and the run
                                        // ends as failed.
                                        IOAPI.uart_Close(port);
                                        return SLOTCMDFAIL;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The module answered, but its name differs from id, so nothing is sent.
                    IOAPI.uart_Close(port);                  
                    return SLOTWRONGID;
                }
            }
            else
            {
                IOAPI.uart_Close(port);                
                return SLOTLOSTIO;
            }
            // Normal end, which also covers the paths where no command was sent.
            IOAPI.uart_Close(port);                       
            return errCode;
        }

        /// <summary>
        /// Search Offline command string by command name
        /// </summary>
        /// <param name="io"> Search of IO module</param>
        /// <param name="cmdName">Target command name</param>
        /// <returns>string, command content</returns>
        public static string SearchOfflineCmd(CIO io, string cmdName)
        {
            // Loads a fresh pair of title and command lists for io instead of using the cached
            // slot lists. The two lists are matched by position.
            List<string> strTitle = new List<string>();
            List<string> strAuto = new List<string>();
            LoadAutoConfigInfo(io, strTitle,strAuto);
            string storedCmd = string.Empty;
            int index = 0;

            // The first title equal to cmdName wins, and index then points to its command.
            foreach (string title in strTitle)
            {
                if (title == cmdName)
                {
                    storedCmd = strAuto[index];
                    break;
                }
                index++;
            }
            // Builds the command as Config does, but with io.netAddress as a two-digit uppercase
            // hex address instead of 00: address 10 and stored "2401M21W" give "$0A01M". When no
            // title matches, storedCmd is empty and Substring throws ArgumentOutOfRangeException.
            return System.Convert.ToChar(System.Convert.ToInt16(storedCmd.Substring(0, 2), 16)).ToString() +
                                    string.Format("{0:X2}", io.netAddress) +
                                    storedCmd.Substring(2, storedCmd.Length - 5);
        }

        /// <summary>
        /// Config command sending to target module if it's remote module
        /// </summary>
        /// <param name="io"> status,config after contruct</param>
        /// <param name="useProtocol">0 for original, 1 for modbus</param>     
        /// <param name="cmdCnt">Config command sending to target module</param> 
        /// <param name="cmdStatus">out, Status of command</param>
        /// <returns></returns>
        public static short RemoteConfig(CIO io, byte useProtocol,
            ref short cmdCnt, ref short[] cmdStatus)
        {
            short cmdErr = 0;
            string modID = string.Empty;
            short iport = 0;
            // The port is read from io before io's other fields are reset.
            short port = io.usePort;
            // Starts at SLOTOK. Command failures overwrite it and the loop continues, so the last
            // failure is returned.
            short errCode = OffLineIO.SLOTOK;
            
            // Resets io's addressing in place to slot 0, address 0, a timeout of 500 and one
            // retry; the caller's io keeps these values. isOffline is false during the exchange
            // and is set true on every return path below.
            io.slotLocate = 0;
            io.netAddress = 0;
            io.useInterface = 0;
            io.useProtocol = 0;
            io.useTimeout = 500;
            io.retry = 1;
            io.delayTime = 0;
            io.isOffline = false;

            // IDs starting "70" or a lowercase "t", or containing "LC" or "SC", are opened at 9600
            // baud; all others use 115200. Both use 8 data bits, parity code 0 and 1 stop bit.
            if (io.module.ID.Substring(0, 2) == "70" ||
                io.module.ID.Substring(0, 1) == "t" ||
                io.module.ID.IndexOf("LC") >= 0 ||
                io.module.ID.IndexOf("SC") >= 0)
                IOAPI.uart_Open(port, 9600, 8, 0, 1);
            else
                IOAPI.uart_Open(port, 115200, 8, 0, 1);

            bool getPinRet = false;
            short errFlag = 0;
            // The INIT pin is read only for modules with supportedProtocol of 0 or less, except
            // 87041, 87042 and an 87040 that has diCh or doCh channels but no aiCh, aoCh, cfCh or
            // pwmCh channels. For the excepted modules, and for any with supportedProtocol above
            // 0, getPinRet is taken as true.
            if (io.supportedProtocol <= 0 && 
                !(io.module.ID == "87041") &&
                !(io.module.ID == "87042") &&
                !(io.module.ID == "87040" && (io.module.diCh > 0 || io.module.doCh > 0) &&
                    io.module.aiCh == 0 && io.module.aoCh == 0 && io.module.cfCh == 0 && io.module.pwmCh == 0))
            {
                CmdDebug PinData = new CmdDebug("Get INIT Pin");
                // The module-name query overwrites this errFlag; only getPinRet decides whether
                // the run goes on.
                errFlag = Protocol.GetINIPin(io, ref PinData, ref getPinRet);
            }
            else
            {
                getPinRet = true;
            }

            if (getPinRet)
            {
                CmdDebug str = new CmdDebug("GetModuleName");
                errFlag = IOAPI.doDCONCmd(io, str, ref iport, "$00M", ref modID, ref cmdErr);
                if (errFlag != 0)
                {
                    io.isOffline = true;
                    IOAPI.uart_Close(port);
                    return SLOTINITFAIL;
                }

                if (modID.Substring(3) == io.module.ID)
                {
                    // The commands come only from slot 0's list, the one GetOfflineIOFromFile
                    // fills. With an empty list nothing is sent and SLOTOK is returned.
                    if (OffLineIO.AutoConfigCmd[0].Count > 0)
                    {
                        // IDs starting "87" skip the protocol command. Others with
                        // supportedProtocol above 0 are sent "$00P" plus remoteProtocol, e.g.
                        // "$00P1", and a failed send ends the run with PROTOCOLNOTSUPPORT.
                        if (io.module.ID.Substring(0, 2) != "87")           // modbus modue not support DCON protocol
                        {
                            // Set protocol of module
                            if (io.supportedProtocol > 0)
                            {
                                CmdDebug str1 = new CmdDebug("Set Module Protocol");
                                errFlag = IOAPI.doDCONCmd(io, str1, ref iport, "$00P" + io.remoteProtocol, ref modID, ref cmdErr);
                                if (errFlag != 0)
                                {
                                    io.isOffline = true;
                                    IOAPI.uart_Close(port);
                                    return PROTOCOLNOTSUPPORT;
                                }
                            }
                        }

                        cmdCnt = (short)OffLineIO.AutoConfigCmd[0].Count;
                        cmdStatus = new short[cmdCnt];

                        // Same four-command limit as in Config, applied before the loop starts.
                        if ((io.module.ID.Substring(0, 4) == "7080") || (io.module.ID == "87082"))
                        {
                            if (OffLineIO.AutoConfigCmd[0][0].Substring(4, 2) == "51")
                                cmdCnt = 4; // for sync delay using command "$AA5" DCON command set
                        }

                        // Decodes commands, checks replies and skips after read and delay commands
                        // as Config does. Here i indexes both the command list and cmdStatus
                        // directly.
                        for (int i = 0; i < cmdCnt; i++)
                        {
                            modID = string.Empty;
                            string cmd = string.Empty;
                            string timeoutParam = string.Empty;

                            string com = OffLineIO.AutoConfigCmd[0][i];
                            cmd = System.Convert.ToChar(System.Convert.ToInt16(com.Substring(com.Length - 3, 2), 16)).ToString();
                            timeoutParam = com.Substring(com.Length - 1, 1);
                            string newCmdStr = System.Convert.ToChar(System.Convert.ToInt16(com.Substring(0, 2), 16)).ToString() +
                                "00" + com.Substring(2, com.Length - 5);
                            // AutoConfigTitle[0][i] must exist for each command sent. A title list
                            // shorter than the command list throws, and the exception is handled
                            // below.
                            CmdDebug dbg = new CmdDebug("R_" + io.module.ID + "_" + OffLineIO.AutoConfigTitle[0][i] + "_" + newCmdStr);

                            try
                            {
                                cmdStatus[i] = OffLineIO.CMDNOEXECUTE;
                                if (timeoutParam == "P")        // power on delay command
                                    dbg.cmdType = -1;
                                errFlag = IOAPI.doDCONCmd(io, dbg, ref iport, newCmdStr, ref modID, ref cmdErr);
                                if (errFlag == 0)
                                {
                                    if (modID.Substring(0, 1) == "?")                   // command fail
                                    {
                                         errCode = OffLineIO.SLOTCMDFAIL;
                                        cmdStatus[i] = OffLineIO.CMDFAILED;
                                    }
                                    else if (modID.Substring(0, 1) != cmd)              // command format error
                                    {
                                         errCode = OffLineIO.SLOTCMDFORMATERR;
                                        cmdStatus[i] = OffLineIO.CMDNOTSUPPORT;
                                    }
                                    else
                                    {
                                         cmdStatus[i] = OffLineIO.CMDOK;                        
                                        if (timeoutParam == "R")            // read command                            
                                        {                                                                                 
                                            if (modID.Substring(3) == OffLineIO.AutoConfigCmd[0][i + 1].Substring(2, OffLineIO.AutoConfigCmd[0][i + 1].Length - 5))
                                            {
                                                cmdStatus[i + 1] = OffLineIO.CMDOK;
                                                cmdStatus[i + 2] = OffLineIO.CMDOK;
                                                cmdStatus[i + 3] = OffLineIO.CMDOK;
                                                cmdStatus[i + 4] = OffLineIO.CMDOK;
                                                i = i + 4;
                                            }
                                            else
                                            {
                                                cmdStatus[i + 1] = OffLineIO.CMDOK;
                                                i = i + 1;
                                            }
                                        }
                                        else if (timeoutParam == "P")       // power on delay command
                                        {
                                            cmdStatus[i + 1] = OffLineIO.CMDOK;
                                            cmdStatus[i + 2] = OffLineIO.CMDOK;
                                            i = i + 2;
                                        }
                                    }
                                }
                                else
                                {
                                    // A delay command with no reply keeps CMDNOEXECUTE and leaves
                                    // errCode unchanged; Config records CMDNORESPONSE in this
                                    // case.
                                    if (timeoutParam != "P")                        // not power on delay
                                    {
                                        errCode = OffLineIO.SLOTCMDFAIL;
                                        cmdStatus[i] = OffLineIO.CMDNORESPONSE;
                                    }                                    
                                }
                            }
                            catch (Exception er)
                            {
                                // Any exception closes the port, marks io offline, prints the
                                // message to the console and ends the run as SLOTCMDFAIL.
                                IOAPI.uart_Close(port);
                                io.isOffline = true;
                                Console.WriteLine("SendCmd Exception " + er.Message);
                                return OffLineIO.SLOTCMDFAIL;
                            }
                        }
                    }
                }
                else
                {
                    io.isOffline = true;
                    IOAPI.uart_Close(port);
                    return SLOTWRONGID;
                }
            }
            else
            {
                io.isOffline = true;
                IOAPI.uart_Close(port);
                return SLOTINITFAIL;
            }
            io.isOffline = true;
            IOAPI.uart_Close(port);
            return errCode;
        }

       /// <summary>
        /// Change string to byte array
        /// </summary>
        /// <param name="s">string input</param>
        /// <returns>convert array</returns>
        public static byte[] Str2Arr(string s)
        {
            // Encodes as UTF-16 little-endian with two bytes per character and no byte-order mark:
            // "AB" gives 41 00 42 00.
            UnicodeEncoding uni = new UnicodeEncoding();
            return uni.GetBytes(s);
        }

        /// <summary>
        /// Change string to ASCII byte array
        /// </summary>
        /// <param name="s">string input</param>
        /// <returns>convert array</returns>
        public static byte[] Str2AscArr(string s)
        {
            // Narrows the UTF-16 bytes to one byte per character. Characters outside ASCII become
            // '?' under the default replacement fallback.
            return Encoding.Convert(Encoding.Unicode, Encoding.ASCII, Str2Arr(s));
        }

        /// <summary>
        /// Change ASCII byte array to string
        /// </summary>
        /// <param name="b">byte array input</param>
        /// <returns>convert string</returns>
        private static string AscArr2Str(byte[] b)
        {
            // Each ASCII byte becomes one UTF-16 character of two bytes.
            return Encoding.Unicode.GetString(
                Encoding.Convert(Encoding.ASCII, Encoding.Unicode, b));
        }

        /// <summary>
        /// Change byte array to string
        /// </summary>
        /// <param name="buffer">byte array input</param>
        /// <returns>convert string</returns>
        public static string Arr2Str(byte[] buffer)
        {
            // Decodes the whole buffer as UTF-16 little-endian, the reverse of Str2Arr.
            UnicodeEncoding uni = new UnicodeEncoding();
            return uni.GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Keeps the slot's title and command lists in step for the response-delay entry. When a
        /// delay is wanted and absent, it appends the title and its fixed command together. When
        /// the entry is present and not wanted, it removes both at the same index. Otherwise the
        /// lists are left as they are, and only the first matching title is considered.
        /// </summary>
        public static void UpdateDelayCmd(int slot, bool hasDelay)
        {
            int i = 0;
            bool find = false;
            // After the loop, i is the index of the first match, or the list's Count when there is
            // none.
            foreach (string title in OffLineIO.AutoConfigTitle[slot])
            {
                if (title == "RESPONSE_DELAY_TIME")
                {
                    find = true;
                    break;
                }
                i++;
            }
            if(hasDelay && !find)
            {
                OffLineIO.AutoConfigTitle[slot].Add("RESPONSE_DELAY_TIME");
                OffLineIO.AutoConfigCmd[slot].Add("7ERD0021W");                
            }
            if (!hasDelay && find)
            {
                OffLineIO.AutoConfigCmd[slot].RemoveAt(i);
                OffLineIO.AutoConfigTitle[slot].RemoveAt(i);
            }
        }

        public static bool GetOffLineIO(CIO io)
        {
            bool t = false;

            short slot = io.slotLocate;

            // For a remote module the static INI source fields are set to the default
            // "R0_<ID>.INI" in the remote config path before any load below.
            if (io.isRemote)
            {
                useDefaultINI = true;
                oldPath = Document.remoteConfigPath;
                oldFile = "R0_" + io.module.ID + ".INI";
            }

           
            // A null or empty list counts as not loaded, so after RemoveOfflineIO the next call
            // reloads.
            if (AutoConfigCmd[slot] == null || AutoConfigCmd[slot].Count == 0)
            {
                slotID[slot] = io.module.ID;
                AutoConfigTitle[slot] = new List<string>();
                AutoConfigCmd[slot] = new List<string>();
                t = LoadAutoConfigInfo(io,
                    AutoConfigTitle[slot], AutoConfigCmd[slot]);
                if (!t)
                    return t;
            }
            else
            {
                // Cached lists that belong to another module are replaced. With the same ID, the
                // cached lists, edits included, are kept.
                if (io.module.ID != slotID[slot])
                {
                    slotID[slot] = io.module.ID;
                    AutoConfigTitle[slot] = new List<string>();
                    AutoConfigCmd[slot] = new List<string>();
                    t = LoadAutoConfigInfo(io, AutoConfigTitle[slot], AutoConfigCmd[slot]);
                    if (!t)
                        return t;
                }
            }

            //Update autoconfig string for remote module
            if (io.module.ID.Substring(0, 1) == "7" ||
                io.module.ID.Substring(0, 1).ToLower() == "t")
            {
                // An empty first command returns false. Otherwise characters 6-7 of the first
                // command become "06". For a non-zero remoteProtocol on a module with aiCh or aoCh
                // channels, characters 6-9 become "0602" instead. Read back by
                // GetOfflineIOFromFile, 0x06 is format case 0 (parity 0, 8 data bits, 1 stop bit)
                // with baud code 6, and "0602" also makes FF 0x02.
                if (AutoConfigCmd[slot][0].Length == 0)
                    return false;
                string autoConfigStr = AutoConfigCmd[slot][0];
                if (io.remoteProtocol == 0)
                    AutoConfigCmd[slot][0] = autoConfigStr.Substring(0, 6) + "06" +
                        autoConfigStr.Substring(8);
                else
                {
                    if(io.module.aiCh > 0 || io.module.aoCh > 0)
                        AutoConfigCmd[slot][0] = autoConfigStr.Substring(0, 6) + "0602" +
                        autoConfigStr.Substring(10);
                    else
                        AutoConfigCmd[slot][0] = autoConfigStr.Substring(0, 6) + "06" +
                        autoConfigStr.Substring(8);
                }
            }          
 
            return t;
        }

        public static CIO GetOfflineIOFromFile(CIO io, string path, string file, ref string iniConfigID)
        {
            // A remote module records this file as its INI source and turns the default file off.
            if (io.isRemote)
            {
                useDefaultINI = false;
                oldFile = file;
                oldPath = path;
            }

            // A file read always fills slot 0's lists, which RemoteConfig replays.
            AutoConfigCmd[0] = new List<string>();
            AutoConfigTitle[0] = new List<string>();

            Log TXTINI = new Log(path, file);
            List<string> allINI = TXTINI.ReadAll(-1, ',', 0, false);

            //Read firmware version
            string firmwareVer = TextUtil.GetINI(allINI, "[SYSTEM]", "FIRMWARE", "");    
            // Stored before the empty-file check, with "" given as the default when the key is
            // missing.
            io.module.configFirmware = firmwareVer;

            // An empty file raises an event and returns null, although io has already been
            // changed.
            if (allINI.Count == 0)
            {
                EventCenter.Raise("GetOfflineIOFromFile", "No Data in " + path + file);
                return null;
            }

            // The ID from "[R0 Configurations]" is used only to check, through LoadAutoConfigInfo,
            // that the module type has a command set. The loaded titles are kept, and the loaded
            // commands are cleared below and replaced by the file's.
            iniConfigID = TextUtil.GetINI(allINI, "[R0 Configurations]", "ID", "");
            io.module.ID = iniConfigID;

            LoadAutoConfigInfo(io, AutoConfigTitle[0], AutoConfigCmd[0]);
            if (AutoConfigCmd[0].Count == 0)
            {
                EventCenter.Raise("GetOfflineIOFromFile", "Not Support for module " + iniConfigID);
                return null;
            }    

            bool ret = false;
            bool ret1 = false;
            bool ret2 = false;
            short configCnt = 0;
            AutoConfigCmd[0].Clear();
            // The three flags act as a small parser. A line containing "[R0_" starts the section,
            // its next ID= line sets the module ID, and the line after that (TOTAL) is taken as a
            // count. Every later line to the end of the file adds the value after '=' as a
            // command. ret2 is checked first so the TOTAL line itself is not added. A later line
            // without '=' makes tmp[1] throw IndexOutOfRangeException.
            foreach (string content in allINI)
            {
                if (ret2)
                {
                    string[] tmp = content.Split('=');
                    AutoConfigCmd[0].Add(tmp[1]);
                    configCnt++;
                }

                if (ret1)
                {
                    string[] tmp1 = content.Split('=');
                    configCnt = System.Convert.ToInt16(tmp1[1],16);
                    ret1 = false;
                    ret2 = true;
                }

                if (content.IndexOf("[R0_") >= 0)
                {
                    // The protocol is the single character at index 4, so "[R0_1]" gives 1; it
                    // also becomes supportedProtocol. Example: "[R0_1]", "ID=7017", "TOTAL=2",
                    // "C00=x", "C01=y" gives protocol 1, ID 7017 and commands x and y.
                    io.remoteProtocol = System.Convert.ToInt16(content.Substring(4,1));
                    io.supportedProtocol = io.remoteProtocol;
                    io.useProtocol = 0;
                    ret = true;
                }

                if (ret)
                {
                    string[] tmp = content.Split('=');
                    if (tmp.Length == 2)
                    {
                        if (tmp[0] == "ID")
                        {
                            io.module.ID = tmp[1];
                            iniConfigID = tmp[1];
                            slotID[0] = iniConfigID;                         
                            ret1 = true;
                            ret = false;
                        }
                    }
                }
            }

            // No TOTAL line followed an ID line in an "[R0_" section, so no commands were read.
            if (!ret2)
            {
                EventCenter.Raise("GetOfflineIOFromFile", "Not The Same ID With Config File " + iniConfigID);
                return null;
            }            
                     
            // The first command's hex pairs are read by position: characters 2-3 are netAddress,
            // 4-5 are TT, 6-7 are cmdLow and 8-9 are FF. For "25010546..." this gives address 1,
            // TT 5 and cmdLow 0x46.
            string newCom = AutoConfigCmd[0][0];
            io.slotLocate = 0;
            io.netAddress = System.Convert.ToInt16(newCom.Substring(2, 2), 16);
            io.TT = System.Convert.ToInt16(newCom.Substring(4, 2), 16);                        
            short cmdLow = System.Convert.ToInt16(newCom.Substring(6, 2), 16);
            // The top two bits of cmdLow select the serial format. For 0x46 = 70, 70 >> 6 = 1
            // gives parity 0, 8 data bits and 2 stop bits. Two hex digits give 0-255, so cases 0-3
            // cover every value.
            switch(((cmdLow>>6)&0xFF))
            {
                case 0: 
                    io.useParity = 0; 
                    io.useDataBit = 8; 
                    io.useStopBit = 1;
                    break;
                case 1:
                    io.useParity = 0;
                    io.useDataBit = 8;
                    io.useStopBit = 2;
                    break;
                case 2:
                    io.useParity = 2;
                    io.useDataBit = 8;
                    io.useStopBit = 1;
                    break;
                case 3:
                    io.useParity = 1;
                    io.useDataBit = 8;
                    io.useStopBit = 1;
                    break;
            }
            // The low six bits are kept as the baud code, so 70 & 0x3F gives 6.
            io.useBaudrate = (short)(cmdLow & 0x3F);
            io.FF = System.Convert.ToInt16(newCom.Substring(8, 2), 16);
            io.useInterface = 0;
            io.useProtocol = 0;
            io.useTimeout = 300;
            io.retry = 1;
            io.delayTime = 0;
            return io;
        }

        /// <summary>
        /// Clears the slot's cache. The empty lists make GetOffLineIO reload, and for any non-empty
        /// module ID the empty slotID makes SaveSlotConfig refuse to save until the lists are
        /// loaded again.
        /// </summary>
        public static void RemoveOfflineIO(int slot)
        {
            slotID[slot] = "";
            AutoConfigTitle[slot] = new List<string>();
            AutoConfigCmd[slot] = new List<string>();
        }

        /// <summary>
        /// Returns the command with the matching title and its index, or an empty string with index
        /// -1.
        /// </summary>
        public static string GetCmd(short slot, string cmdName, ref int index)
        {
            // index is advanced before each comparison, so on a match it equals that title's
            // position, which is then used in the parallel command list.
            index = -1;
            foreach (string title in AutoConfigTitle[slot])
            {
                index += 1;
                if (title == cmdName)
                    return AutoConfigCmd[slot][index];
            }
            index = -1;
            return String.Empty;
        }

        public static string UpdateCmd(CIO io, short aa, short slot, ref int index,
            string cmdName, string updateCmd)
        {
            // Only index is taken from GetCmd. The whole stored command, reply code and mode flag
            // included, is then replaced by updateCmd as given.
            GetCmd(slot, cmdName, ref index);

            if (index == -1)
            {
                EventCenter.Raise("Command not find error", cmdName);
               return String.Empty;
            }
            AutoConfigCmd[slot][index] = updateCmd;

            return updateCmd;
        }

        /// <summary>
        /// Rewrites a stored command's middle part, keeping its head and last three characters, and
        /// returns the reply string the module is expected to give.
        /// </summary>
        public static string SetCmd(CIO io, short aa, short slot, ref int index, 
            string cmdHead, string cmdName, string cmdBody)
        {
            // The default return is "?" plus aa in two hex digits, so aa 1 gives "?01". It is
            // returned when the title is missing or cmdHead differs.
            string s = "?" + String.Format("{0:X2}", aa);
            string cmd = string.Empty;
            string buf = GetCmd(slot, cmdName, ref index);

            if (index == -1)
            {
                EventCenter.Raise("Command not find error", cmdName);
                return s;
            }

            // cmdHead must equal the stored command's first two characters, so only the middle
            // part can change through this method.
            if (cmdHead != buf.Substring(0, 2))
            {
                EventCenter.Raise("Command error", cmdName);
                
                EventCenter.ConfigEvent(1, index.ToString() + " :: " + cmdName + 
                    "[ " + buf + " ]; [ " + cmdBody + " ];", 
                    " (" + Var.ErrorCodeStr[13] + ")");

                return s;
            }
            // The last three characters, the reply code and the mode flag, are carried over
            // unchanged.
            cmd = buf.Substring(buf.Length - 3, 3);
            string cmdStr = System.Convert.ToChar(System.Convert.ToByte(buf.Substring(buf.Length - 3, 2), 16)).ToString();
            // cmdHead is a string, so the X2 format is ignored and it is inserted as given. With
            // stored "2401M21W", cmdHead "24" and cmdBody "02N", newCmd is "2402N21W".
            string newCmd = string.Format("{0:X2}{1}{2}", cmdHead, cmdBody, cmd);

            // A '>' reply carries no address. Any other reply character gets aa appended, so the
            // example above with aa 1 returns "!01".
            if (cmdStr == ">")
                s = cmdStr;
            else
                s = cmdStr + String.Format("{0:X2}", aa);

            EventCenter.ConfigEvent(0, "Index[" + index.ToString() + "] :: " + cmdName +
                "[ " + newCmd + " ]; [ Command Updated OK ];",
                " (" + Var.ErrorCodeStr[0] + ")");

            AutoConfigCmd[slot][index] = newCmd;

            return s;
        }

        /// <summary>
        /// Replaces the slot's lists with a fresh load for io's module. If configCmd has entries,
        /// their commands replace the loaded ones while the loaded titles are kept.
        /// </summary>
        public static bool UpdateConfigCmd(CIO io, List<string> configCmd)
        {
            bool ret = false;

            short slot = io.slotLocate;
            AutoConfigTitle[slot] = new List<string>();
            AutoConfigCmd[slot] = new List<string>();

            // For 87017Z and 87017D, aiCh is set from configCmd's length before loading. For
            // 87017Z, 22 commands give 20 channels and any other count 10; for 87017D, 18 give 16
            // and any other count 8.
            if (io.module.ID == "87017Z")
            {
                if (configCmd.Count == 22)
                    io.module.aiCh = 20;
                else
                    io.module.aiCh = 10;
            }

            if (io.module.ID == "87017D")
            {
                if (configCmd.Count == 18)
                    io.module.aiCh = 16;
                else
                    io.module.aiCh = 8;
            }

            ret = LoadAutoConfigInfo(io, AutoConfigTitle[slot], AutoConfigCmd[slot]);
            if (ret)
            {
                slotID[slot] = io.module.ID;
                // An empty configCmd keeps the loaded default commands. Entries are copied into
                // the cache, so later adds or removals on configCmd don't reach it.
                if (configCmd.Count > 0)
                {
                    AutoConfigCmd[slot].Clear();
                    foreach (string res in configCmd)
                    {
                        AutoConfigCmd[slot].Add(res);
                    }
                }
            }
            
            return ret;

        }

        /// <summary>
        /// Sets aiCh from singleEnded and then reloads the slot's default lists. Any ID containing
        /// "17Z" gets 20 or 10 channels, and 87017D gets 16 or 8; the loaded commands replace any
        /// edited ones.
        /// </summary>
        public static bool ChangeSingle_DifferentConfigCmd(CIO io, bool singleEnded)
        {
            bool ret = false;

            short slot = io.slotLocate;
            AutoConfigTitle[slot] = new List<string>();
            AutoConfigCmd[slot] = new List<string>();

            if (io.module.ID.IndexOf("17Z") >= 0)
            {
                if (singleEnded)
                    io.module.aiCh = 20;
                else
                    io.module.aiCh = 10;
            }

            if (io.module.ID == "87017D")
            {
                if (singleEnded)
                    io.module.aiCh = 16;
                else
                    io.module.aiCh = 8;
            }

            ret = LoadAutoConfigInfo(io, AutoConfigTitle[slot], AutoConfigCmd[slot]);
            if (ret)
            {
                slotID[slot] = io.module.ID;               
            }

            return ret;
        }

        public static bool SaveSlotConfig(CIO io)
        {
            bool ret = false;

            // Saving is refused unless the cached lists were loaded for this module ID, so a slot
            // cleared by RemoveOfflineIO or loaded for another module is not written.
            if (slotID[io.slotLocate] != io.module.ID)
            {
                return false;
            }

            try
            {
                Log TXTINI; 
                // Remote modules are saved as "R<slot>_<ID>.INI" in the remote path, and others as
                // "S<slot>_<ID>.INI", e.g. "S2_87017.INI" in the auto-config path.
                if (io.isRemote)
                    TXTINI = new Log(Document.remoteConfigPath,
                        ("R" + io.slotLocate.ToString() + "_" + io.module.ID + ".INI"));
                else
                    TXTINI = new Log(Document.autoConfigPath, 
                        ("S" + io.slotLocate.ToString() + "_" + io.module.ID + ".INI"));
                TXTINI.OpenOverwrite("[SYSTEM]");
                List<string> saveCnt = new List<string>();
                if (io.isRemote)
                {
                    saveCnt.Add("UNIT=REMOTE " + io.module.ID);
                    saveCnt.Add("FIRMWARE=" + io.module.Firmware);
                }
                else
                {
                    // OSPlatform values other than 1-4 write no UNIT line.
                    switch (Utility.OSPlatform)
                    {
                        case 1:
                            saveCnt.Add("UNIT=WINPAC");
                            break;
                        case 2:
                            saveCnt.Add("UNIT=XPAC-CE6");
                            break;
                        case 3:
                            saveCnt.Add("UNIT=XPAC-WES");
                            break;
                        case 4:
                            saveCnt.Add("UNIT=VP-6000");
                            break;
                    }
                }

                saveCnt.Add("[COMMENTS]");
                foreach (string res in INIComment)
                {
                    saveCnt.Add(res);
                }

                List < string > modComment = IOConfigComment(io.slotLocate, io);
                foreach (string res in modComment)
                {
                    saveCnt.Add(res);
                }

                saveCnt.Add("\n");
                // Config searches for the "[SlotN]" header, and GetOfflineIOFromFile for "[R0_"
                // followed by the protocol digit.
                if (io.isRemote)
                    saveCnt.Add("[R" + io.slotLocate.ToString() + "_" + io.remoteProtocol.ToString() + "]");
                else
                    saveCnt.Add("[Slot" + io.slotLocate.ToString() + "]");

                saveCnt.Add("ID=" + io.module.ID);
                // TOTAL is written as uppercase hex without padding, and keys as C plus two hex
                // digits: 12 commands give TOTAL=C and keys C00 to C0B. Config reads TOTAL back
                // with base 16.
                saveCnt.Add("TOTAL=" + String.Format("{0:X}", AutoConfigCmd[io.slotLocate].Count));

                int j = 0;
                foreach (string cmd in AutoConfigCmd[io.slotLocate])
                {
                    saveCnt.Add(String.Format("C{0:X2}={1}", j, cmd));
                    j++;
                }
                TXTINI.Overwrite(saveCnt);
                ret = true;
            }
            catch (Exception)
            {
                // Any exception while building or writing the file gives false.
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Collects the lines after a "[SYSTEM]" line and then those after "[COMMENTS]". Each run
        /// stops at the first later line containing '[', so a comment line with '[' in it ends that
        /// run early. For a file laid out as SaveSlotConfig writes it, the result is the UNIT and
        /// FIRMWARE lines followed by the comment lines.
        /// </summary>
        public static List<string> LoadRemoteComment(string path, string file)
        {
            Log TXTINI = new Log(path, file);
            List<string> res = new List<string>();
            List<string> allINI = TXTINI.ReadAll(-1, ',', 0, false);
            bool ret = false;

            foreach (string content in allINI)
            {
                if (ret)
                {
                    if (content.IndexOf("[") >= 0)
                        break;
                    res.Add(content);
                }
                if (content == "[SYSTEM]")
                    ret = true;
            }

            // The second pass starts over from the top of the file, so the two sections are found
            // wherever they appear.
            ret = false;
            foreach (string content in allINI)
            {
                if (ret)
                {
                    if (content.IndexOf("[") >= 0)
                        break;
                    res.Add(content);
                }
                if (content == "[COMMENTS]")
                    ret = true;
            }

            return res;
        }
    }
}
