/*
 * Reads and writes the application's INI settings and folders: search options in config.ini, one
 * description file per module, the scanned interface and device list in io.ini, UI language
 * tables, and the per-slot auto-configuration command files. Init must run first. It creates the
 * remote folder, picks the auto-config folder, loads or writes the search options into
 * Utility.sOption, and then lets registry values replace both folder paths. The static path
 * fields, Utility.sOption, IOAPI.InterfaceContainer and configArr are shared state.
 * LoadAutoConfigCmd fills configArr, and SaveSlotAutoConfigCmd writes it back. Most failures are
 * passed to EventCenter.Raise and end in a false or empty result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace LANNOTRA
{
    public static class Document
    {
        /// <summary>
        /// Every path is built once, when the type is initialized, from Platform.GetAppPath() with
        /// backslash separators. Folder paths end in a backslash because callers append file names
        /// directly.
        /// </summary>
        static string configPath = Platform.GetAppPath() + @"\system\config.ini";
        public static string modulePath = Platform.GetAppPath() + @"\system\module\";
        static string dconPath = Platform.GetAppPath() + @"\system\dcon.ini";
        static string modbusPath = Platform.GetAppPath() + @"\system\modbus.ini";
        static string searchIOPath = Platform.GetAppPath() + @"\system\io.ini";
        public static string logPath = Platform.GetAppPath() + @"\log_report\";
        static string languagePath = Platform.GetAppPath() + @"\language\";
        /// <summary>
        /// Public and reassigned by Init, first from config.ini and then from the registry. Every
        /// auto-config read and write adds a file name to this value, so it must end in a
        /// separator.
        /// </summary>
        public static string autoConfigPath = Platform.GetAppPath() + @"\auto_config\";
        /// <summary>
        /// Replaced in Init by the registry value "Remote" when that value exists. The folder
        /// created in Init is the default one, made before the registry is read.
        /// </summary>
        public static string remoteConfigPath = Platform.GetAppPath() + @"\remote_config\";
        public static string imgPath = Platform.GetAppPath() + @"\system\image\";
        /// <summary>
        /// Used whenever GetSlotAutoConfigCmd or SaveSlotAutoConfigCmd is given an empty file name.
        /// </summary>
        static string autoConfigINI = "autoConfig.ini";
        /// <summary>
        /// Holds one entry per slot, indexed by slot number. LoadAutoConfigCmd allocates a new
        /// array on each call, and SaveSlotAutoConfigCmd reads it. That method skips null entries,
        /// and an exception there is reported if the array was never allocated.
        /// </summary>
        public static AutoConfigStruct[] configArr;

        /// <summary>
        /// The order matters. The search options must be in Utility.sOption before other code reads
        /// them, and the registry step runs last so that its paths replace the ones taken from
        /// config.ini.
        /// </summary>
        public static void Init()
        {
            bool pout = false;
            // Keeps the default remote folder before the registry may replace remoteConfigPath. It
            // is the value written back when the registry has no "Remote".
            string _remotePath=remoteConfigPath;
            // Default auto-config folder. It is written to the registry when "Path" is missing and
            // used as the fallback there.
            string _configPath = Platform.GetAppPath() + @"\auto_config\";
            // Opened under HKEY_CURRENT_USER, so each Windows user has separate stored paths.
            string keyPath = @"SOFTWARE\Apps\Dcon_Utility";

            if (pout) Console.WriteLine("remote config " + remoteConfigPath);
            FileUtil.MKDir(remoteConfigPath);
            if (pout) Console.WriteLine("bug 0");
            RegistryKey hcu = Registry.CurrentUser;
            if (pout) Console.WriteLine("bug 1");
            RegistryKey newhcu;
            if (pout) Console.WriteLine("bug 2");

            // Whether config.ini exists is captured here and decides below whether the options are
            // loaded from it or written to create it.
            FileInfo f = new FileInfo(configPath);
            if (pout) Console.WriteLine("configPath " + configPath);
            #region
            autoConfigPath = GetAutoConfigPath();
            // GetAutoConfigPath returns a single backslash when config.ini has no AUTOCONFIG path.
            // That value, an empty string or a folder that does not exist all fall back to the
            // default auto_config folder.
            if (autoConfigPath == @"\" || autoConfigPath == "" || !FileUtil.DirectoryExists(autoConfigPath)) autoConfigPath = Platform.GetAppPath() + @"\auto_config\";
            if (pout) Console.WriteLine("bug 3");
            #endregion
            #region
            // A fresh option object is created before loading. When config.ini is missing,
            // SaveSearchOption then writes this object's initial values.
            Utility.sOption = new SearchComportOption();
            if (pout) Console.WriteLine("bug 4 " + configPath);
            if (f.Exists)
            {
                if (pout) Console.WriteLine("bug 4_1");

                try
                {
                    if (pout) Console.WriteLine("bug 4_2");
                    LoadSearchOption();
                }
                catch (Exception e)
                {
                    // A bad value in config.ini does not stop Init. Options read before the
                    // failing key keep their loaded values, and the rest keep the values from the
                    // new SearchComportOption.
                    EventCenter.Raise(e.Message, "Exception when tring to load search options");
                }
            }
            else
            {
                try
                {
                    if (pout) Console.WriteLine("bug 4_3");
                    SaveSearchOption();
                }
                catch(Exception e)
                {
                    EventCenter.Raise(e.Message, "Exception when tring to save search options");
                }
            }
            #endregion
            #region
            if (pout) Console.WriteLine("bug 5");
            // When the registry value "Path" exists, it replaces the folder chosen above without
            // checking that the folder exists. When the key or its values are missing, defaults
            // are written so the next start finds them.
            // A missing value also gives its default folder for this run.
            newhcu = hcu.OpenSubKey(keyPath);
            if (newhcu != null)
            {
                // This replaces the folder chosen from config.ini above, even when that folder was
                // valid.
                autoConfigPath = (string)newhcu.GetValue("Path");
                if (pout) Console.WriteLine("bug 6");
                if (autoConfigPath == null)
                {
                    if (pout) Console.WriteLine("bug 7");
                    // OpenSubKey with only a name gives a read-only key, so a writable handle
                    // comes from CreateSubKey before SetValue. The key is then reopened so that
                    // "Remote" can still be read.
                    newhcu = hcu.CreateSubKey(keyPath);
                    newhcu.SetValue("Path", _configPath);
                    newhcu.Close();
                    autoConfigPath = _configPath;
                    newhcu = hcu.OpenSubKey(keyPath);

                }
                // Same pattern as "Path": a missing "Remote" value is written with the default
                // folder, and that folder is used for this run.
                remoteConfigPath = (string)newhcu.GetValue("Remote");
                if (pout) Console.WriteLine("bug 8");
                if (remoteConfigPath == null)
                {
                    if (pout) Console.WriteLine("bug 9");
                    newhcu = hcu.CreateSubKey(keyPath);
                    newhcu.SetValue("Remote", _remotePath);
                    newhcu.Close();
                    remoteConfigPath = _remotePath;
                }
                if (pout) Console.WriteLine("keypath {0}", (string)newhcu.GetValue("Path"));
                newhcu.Close();
            }
            else
            {
                if (pout) Console.WriteLine("bug 10");
                // First run for this user: the key is created with both default folders.
                // autoConfigPath keeps the value chosen from config.ini, and remoteConfigPath
                // keeps its static default.
                newhcu = hcu.CreateSubKey(keyPath);
                newhcu.SetValue("Path", _configPath);
                newhcu.SetValue("Remote", _remotePath);
                newhcu.Close();
            }
            #endregion
        }

        /// <summary>
        /// Fills o.module with channel counts, description, plugin DLL, namespace and class from
        /// modulePath\&lt;id&gt;.ini, reading the section named by the adjusted id. It returns true
        /// only when every key parses and DESCRIPTION is present. A missing file, a missing
        /// description or any exception raises an event and returns false.
        /// </summary>
        public static bool LoadModuleINI(String id ,ref CIO o)
        {
            try
            {
                INI ini;
                FileInfo f;
                // For module type 1, "7" is inserted after the first character of the id for both
                // the file name and the section. For example, "8017" becomes "87017". An empty id
                // throws, and the catch below handles it.
                if (o.module.moduleType == 1)
                {
                    f = new FileInfo(modulePath + id.Substring(0, 1) + "7" + id.Substring(1) + ".ini");
                    id = id.Substring(0, 1) + "7" + id.Substring(1);
                }
                else
                {
                    // A slash cannot appear in a file name, so this one id is mapped to a file and
                    // section name with an underscore.
                    if (id == "8017H/HS") id = "8017H_HS";
                    f = new FileInfo(modulePath + id + ".ini");
                }
                if (f.Exists)
                {
                    ini = new INI(modulePath + id + ".ini", false);
                    string english = String.Empty;
                    // The same string is reused as the output buffer for every read. A non-numeric
                    // count makes Convert.ToInt16 throw, which lands in the catch below.
                    ini.ReadINI(id, "DI_CHANNEL_COUNT", "0", ref english);
                    o.module.diCh = Convert.ToInt16(english);
                    ini.ReadINI(id, "DO_CHANNEL_COUNT", "0", ref english);
                    o.module.doCh = Convert.ToInt16(english);
                    ini.ReadINI(id, "AI_CHANNEL_COUNT", "0", ref english);
                    o.module.aiCh = Convert.ToInt16(english);
                    ini.ReadINI(id, "AO_CHANNEL_COUNT", "0", ref english);
                    o.module.aoCh = Convert.ToInt16(english);
                    ini.ReadINI(id, "COUNT_FREQ_CHANNEL_COUNT", "0", ref english);
                    o.module.cfCh = Convert.ToInt16(english);
                    ini.ReadINI(id, "PWM_CHANNEL_COUNT", "0", ref english);
                    o.module.pwmCh = Convert.ToInt16(english);
                    // The text "0" marks a missing description. In that case the channel counts
                    // are already copied into o.module, but the module is flagged as not supported
                    // and the DLL fields are left unchanged.
                    ini.ReadINI(id, "DESCRIPTION", "0", ref english);
                    o.module.ioDescr = english;
                    if(english=="0"){
                        o.module.ioDescr = "NOT SUPPORTED Module";
                        return false;
                    }
                    // Modules flagged remote8K load their plugin from REMOTE8KDLL and
                    // REMOTE8KCLASS instead of FORMDLL and CLASS. NAMESPACE is shared by both
                    // kinds.
                    if (o.module.remote8K) ini.ReadINI(id, "REMOTE8KDLL", "0", ref english);
                    else ini.ReadINI(id, "FORMDLL", "0", ref english);
                    o.module.moduleDLL = english;
                    ini.ReadINI(id, "NAMESPACE", "0", ref english);
                    o.module.moduleNameSpace = english;
                    if (o.module.remote8K) ini.ReadINI(id, "REMOTE8KCLASS", "0", ref english);
                    else ini.ReadINI(id, "CLASS", "0", ref english);
                    o.module.moduleClass = english;
                    return true;
                }
                else
                {
                    string str;
                    str = "Can not find " + id + ".ini at path" + modulePath + "\n";
                    str += "Please mail to service@vendor.example";
                    EventCenter.Raise(str, "Not Supported Module " + id);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Covers parse errors and file access errors alike. The message is raised under
                // the module id, which may already carry the inserted "7".
                EventCenter.Raise(ex.Message, "Not Supported Module " + id);
                return false;
            }
        }

        /// <summary>
        /// Writes o.module's counts and plugin names into the section named by id in an existing
        /// modulePath\&lt;id&gt;.ini, and returns false with an event when the file is absent. It
        /// always writes FORMDLL and CLASS, never the REMOTE8K keys. Exceptions from parsing or
        /// writing are not caught here.
        /// </summary>
        public static bool SaveModuleINI(String id, CIO o)
        {
            INI ini;
            string t=String.Empty;
            FileInfo f = new FileInfo(modulePath + id + ".ini");
            if (f.Exists)
            {
                bool isExist = false;
                ini = new INI(modulePath + id + ".ini", true);
                //Total
                ini.ReadINI("MODULE", "TOTAL", "0", ref t);
                // MODULE/TOTAL must be numeric, otherwise Convert.ToInt32 throws to the caller.
                int total = Convert.ToInt32(t);
                // The entries are named M000, M001 and so on. For example, with TOTAL 2 and
                // neither M000 nor M001 equal to id, M002 is set to id and TOTAL becomes 3. When
                // the id is already listed, the index is left unchanged.
                for (int i = 0; i < total; i++)
                {
                    ini.ReadINI("MODULE", "M" + String.Format("{0:000}", i), "0", ref t);
                    if (t == id)
                    {
                        isExist = true;
                    }
                }
                if (!isExist)
                {
                    ini.WriteINI("MODULE", "TOTAL", (total + 1).ToString());
                    ini.WriteINI("MODULE", "M" + String.Format("{0:000}", total), id);
                }

                ini.WriteINI(id, "DI_CHANNEL_COUNT", o.module.diCh.ToString());
                ini.WriteINI(id, "DI_CHANNEL_COUNT", o.module.diCh.ToString());
                ini.WriteINI(id, "DO_CHANNEL_COUNT", o.module.doCh.ToString());
                ini.WriteINI(id, "AI_CHANNEL_COUNT", o.module.aiCh.ToString());
                ini.WriteINI(id, "AO_CHANNEL_COUNT", o.module.aoCh.ToString());
                ini.WriteINI(id, "COUNT_FREQ_CHANNEL_COUNT", o.module.cfCh.ToString());
                ini.WriteINI(id, "PWM_CHANNEL_COUNT", o.module.pwmCh.ToString());
                ini.WriteINI(id, "DESCRIPTION", o.module.ioDescr);
                ini.WriteINI(id, "FORMDLL", o.module.moduleDLL);
                ini.WriteINI(id, "NAMESPACE", o.module.moduleNameSpace);
                ini.WriteINI(id, "CLASS", o.module.moduleClass);
                return true;
            }
            else
            {
                EventCenter.Raise("Can not save " + id + ".ini at path" + modulePath, "Save module ini file failed");
                return false;
            }
        }

        public static bool FileExist(String file)
        {
            FileInfo f = new FileInfo(file);
            return f.Exists;
        }

        /// <summary>
        /// Only updates config.ini. autoConfigPath keeps its current value until Init reads the new
        /// path on the next start. The result is always true.
        /// </summary>
        public static bool SetAutoConfigPath(String path)
        {
            INI ini = new INI(configPath, true);
            ini.WriteINI("AUTOCONFIG", "path", path);
            return true;
        }

        /// <summary>
        /// Returns a single backslash when the key is missing, which Init treats as "not set".
        /// </summary>
        public static String GetAutoConfigPath()
        {
            String path = String.Empty;
            INI ini = new INI(configPath, false);
            ini.ReadINI("AUTOCONFIG", "path", "\\", ref path);
            return path;
        }

        /// <summary>
        /// Copies config.ini's SYSTEM and COM values into Utility and Utility.sOption.
        /// Utility.sOption must already exist. Parse exceptions are not caught here, so one bad
        /// value stops the remaining reads, and Init reports the failure.
        /// </summary>
        public static bool LoadSearchOption()
        {

            bool pout = false;
            bool baudEnabled = false;
            string english = string.Empty;

            if (pout) Console.WriteLine("New INI");
            INI ini = new INI(configPath, false);
            ini.ReadINI("SYSTEM", "log", "False", ref english);
            // Convert.ToBoolean accepts only "True" or "False", in any letter case. Any other text
            // throws.
            Utility.LogProtocol = Convert.ToBoolean(english);
            if (pout) Console.WriteLine("New INI Protocol" + english);
            ini.ReadINI("SYSTEM", "debug", "False", ref english);
            Utility.Debug = Convert.ToBoolean(english);
            ini.ReadINI("SYSTEM", "language", "English", ref english);
            Utility.Language = english;
            //search com port
            ini.ReadINI("COM", "port", "1", ref english);
            if (pout) Console.WriteLine("New INI COM Port" + english);
            // When the saved port is not present, the first listed port is used, if there is one.
            // Its number is parsed from the text after "COM". For example,
            // "COM3" gives 3.
            List<string> validPort=IOAPI.GetPortList();
            if (pout) Console.WriteLine("New INI Port List Count" + validPort.Count.ToString());
            bool portFound = false;
            foreach (string s in validPort)
            {
                if (pout) Console.WriteLine("New INI PortList " + s);
                // The stored value is the number only. For example, "3" matches the port named
                // "COM3".
                if (s == "COM" + english)
                {
                    portFound = true;
                    Utility.sOption.portNumber = Convert.ToInt16(english);
                    break;
                }
            }
            // If the port list is empty, portNumber keeps its previous value. A listed name that
            // does not start with three letters and a number makes this parse throw.
            if (!portFound && validPort.Count > 0) Utility.sOption.portNumber = Convert.ToInt16(validPort[0].Substring(3));
            //search start address
            ini.ReadINI("COM", "start", "1", ref english);
            Utility.sOption.startAddress = Convert.ToInt16(english);
            //search end address
            ini.ReadINI("COM", "end", "1", ref english);
            Utility.sOption.endAddress = Convert.ToInt16(english);
            // A reversed range is replaced by the full range. For example, start 10 and end 5 give
            // 0 to 255. With both keys missing, the range is 1 to 1.
            if (Utility.sOption.endAddress < Utility.sOption.startAddress)
            {
                Utility.sOption.startAddress = 0;
                Utility.sOption.endAddress = 255;
            }
            //search timeout delay
            ini.ReadINI("COM", "timeout", "300", ref english);
            Utility.sOption.useTimeout = Convert.ToInt16(english);

            // The list is rebuilt from keys ccA down to cc3, with i formatted in hex, so enabled
            // codes are added in descending order. A missing key counts as enabled, and only the
            // exact text "1" enables a code. For example, only cc6 and ccA set to "1" gives the
            // list 10, 6.
            Utility.sOption.baudrate.Clear();
            for (int i = 0x0A; i > 0x02; i--)
            {
                ini.ReadINI("COM", "cc" + String.Format("{0:X}", i), "1", ref english);
                if (english == "1")
                {
                    baudEnabled = true;
                    Utility.sOption.baudrate.Add(i);
                }
            }
            // When every key is disabled, the list is never left empty: codes 0x0A and 0x06 are
            // added.
            if (!baudEnabled)
            {
                Utility.sOption.baudrate.Add(0x0A);
                Utility.sOption.baudrate.Add(0x06);
            }
            //search checksum of disable or enable
            ini.ReadINI("COM", "check0", "True", ref english);
            Utility.sOption.noChecksum = Convert.ToBoolean(english);
            ini.ReadINI("COM", "check1", "True", ref english);
            Utility.sOption.needChecksum = Convert.ToBoolean(english);
            // At least one checksum mode stays selected. If both flags are off, "no checksum" is
            // switched back on.
            if (!Utility.sOption.noChecksum && !Utility.sOption.needChecksum) Utility.sOption.noChecksum = true;
            //search protocol
            ini.ReadINI("COM", "dcon", "True", ref english);
            Utility.sOption.useDCON = Convert.ToBoolean(english);
            ini.ReadINI("COM", "rtu", "True", ref english);
            Utility.sOption.useRTU = Convert.ToBoolean(english);
            ini.ReadINI("COM", "ascii", "True", ref english);
            Utility.sOption.useASCII = Convert.ToBoolean(english);
            // At least one protocol stays selected, with DCON as the fallback.
            if (!Utility.sOption.useDCON && !Utility.sOption.useRTU && !Utility.sOption.useASCII) Utility.sOption.useDCON = true;
            //search parity
            ini.ReadINI("COM", "n81", "True", ref english);
            Utility.sOption.useN81 = Convert.ToBoolean(english);
            ini.ReadINI("COM", "n82", "True", ref english);
            Utility.sOption.useN82 = Convert.ToBoolean(english);
            ini.ReadINI("COM", "even", "True", ref english);
            Utility.sOption.useEven = Convert.ToBoolean(english);
            ini.ReadINI("COM", "odd", "True", ref english);
            Utility.sOption.useOdd = Convert.ToBoolean(english);
            // At least one framing stays selected, with N81 as the fallback.
            if (!Utility.sOption.useN81 && !Utility.sOption.useN82 && !Utility.sOption.useEven && !Utility.sOption.useOdd) Utility.sOption.useN81 = true;
            //special hardware 
            ini.ReadINI("COM", "rts_toggle", "True", ref english);
            Utility.sOption.needRTSToggle = Convert.ToBoolean(english);
            ini.ReadINI("COM", "set_rts", "True", ref english);
            Utility.sOption.needSetRTS = Convert.ToBoolean(english);
            if (pout) Console.WriteLine("New INI end");
            return true;
        }

        /// <summary>
        /// Writes Utility.sOption into config.ini in the key layout LoadSearchOption reads. The
        /// SYSTEM language is always written as the fixed text "English", whatever Utility.Language
        /// holds. The SYSTEM log and debug keys are not written.
        /// </summary>
        public static bool SaveSearchOption()
        {
            INI ini = new INI(configPath, true);
            ini.WriteINI("SYSTEM", "language", "English");
            ini.WriteINI("COM", "port", Utility.sOption.portNumber.ToString());
            ini.WriteINI("COM", "start", Utility.sOption.startAddress.ToString());
            ini.WriteINI("COM", "end", Utility.sOption.endAddress.ToString());
            ini.WriteINI("COM", "timeout", Utility.sOption.useTimeout.ToString());
            // All eight baud keys are first set to "0", then "1" is written for each listed code.
            // Without this step, codes absent from the list would read back as enabled, because a
            // missing key defaults to "1".
            for (int i = 0x03; i <= 0x0A; i++)
            {
                ini.WriteINI("COM", "cc" + String.Format("{0:X}", i), "0");
            }
            for (int i = 0; i < Utility.sOption.baudrate.Count; i++)
            {
                // Each list entry is converted through its text, so it must be a number within
                // short range. The key is the hex form, so 10 becomes "ccA" and 6 becomes "cc6".
                short bd = Convert.ToInt16(Utility.sOption.baudrate[i].ToString());
                ini.WriteINI("COM", "cc" + String.Format("{0:X}", bd), "1");
            }
            ini.WriteINI("COM", "check0", Utility.sOption.noChecksum.ToString());
            ini.WriteINI("COM", "check1", Utility.sOption.needChecksum.ToString());
            ini.WriteINI("COM", "dcon", Utility.sOption.useDCON.ToString());
            ini.WriteINI("COM", "rtu", Utility.sOption.useRTU.ToString());
            ini.WriteINI("COM", "ascii", Utility.sOption.useASCII.ToString());
            ini.WriteINI("COM", "n81", Utility.sOption.useN81.ToString());
            ini.WriteINI("COM", "n82", Utility.sOption.useN82.ToString());
            ini.WriteINI("COM", "even", Utility.sOption.useEven.ToString());
            ini.WriteINI("COM", "odd", Utility.sOption.useOdd.ToString());
            ini.WriteINI("COM", "rts_toggle", Utility.sOption.needRTSToggle.ToString());
            ini.WriteINI("COM", "set_rts", Utility.sOption.needSetRTS.ToString());
            return true;
        }

        /// <summary>
        /// Writes a snapshot of every interface in IOAPI.InterfaceContainer, each of its devices
        /// and each device's service commands into io.ini, then saves the file. The section names
        /// nest: Interface_NN, Interface_NN_Device_NNN and Interface_NN_Device_NNN_Service_NN.
        /// LoadSearchIOInfo reads back the same layout. Exceptions are not caught here, so a
        /// failure before the final Save leaves the file unsaved.
        /// </summary>
        public static bool SaveSearchIOInfo()
        {
            // Utility.OSPlatform is used as an index into this array. Indexes 0 to 3 give a name,
            // and higher indexes up to 9 give null.
            String[] OSPlatform = new String[10] {"PC", "WINPAC", "XPE", "CE_XPE", null, null, null, null, null, null};
            INI ini = new INI(searchIOPath, false);
            ini.WriteINI("System", "Hardware", OSPlatform[Utility.OSPlatform]);
            ini.WriteINI("System", "Utility", Utility.GetVersion());
            ini.WriteINI("System", "Date", DateTime.Now.ToShortDateString());
            int itfCnt = IOAPI.InterfaceContainer.Count;
            ini.WriteINI("Driver", "InterfaceCount", itfCnt.ToString());
            for (int i = 0; i < itfCnt; i++)
            {
                ClientInterface itf = IOAPI.InterfaceContainer[i];
                int devCnt=itf.Count;
                // Interface numbers use two digits and device numbers three. For example,
                // interface 1, device 12 gives "Interface_01_Device_012".
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "DeviceCount", devCnt.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "InterfaceType", itf.interfaceType.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Port", itf.portIndex.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Protocol", itf.useProtocol.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "IP", itf.IP);
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Baudrate", itf._IOPort.BaudRate.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Databit", itf._IOPort.DataBits.ToString());
                // LoadSearchIOInfo compares the parity text with "None", "Odd" and "Even", and the
                // stop-bit text with "One" and "Two". Any other text reads back as parity 0 or one
                // stop bit.
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Parity", itf._IOPort.Parity.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Stopbit", itf._IOPort.StopBits.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Checksum", itf.useChecksum.ToString());
                ini.WriteINI("Interface_" + String.Format("{0:00}", i), "Timeout", itf.useTimeout.ToString());
                for (int j = 0; j < devCnt; j++)
                {
                    String sect = "Interface_" + String.Format("{0:00}", i) + "_Device_" + String.Format("{0:000}", j);
                    CIO cio = itf[j];
                    // The name is prefixed with "I-" for protocol 0 and "M-" for any other
                    // protocol. LoadSearchIOInfo takes the prefix off again when it reads the name
                    // back into module.ID.
                    if (cio.useProtocol == 0)
                        ini.WriteINI(sect, "DeviceName", "I-" + cio.module.ID);
                    else
                        ini.WriteINI(sect, "DeviceName", "M-" + cio.module.ID);
                    ini.WriteINI(sect, "IOType", cio.module.moduleType.ToString());
                    // The loader reads as many service sections as ServiceCount says. This value
                    // is serviceCnt, while the loop below writes cmdList.Count sections, so the
                    // two must agree for every service to round-trip.
                    ini.WriteINI(sect, "ServiceCount", cio.module.serviceCnt.ToString());
                    ini.WriteINI(sect, "NetID", cio.netAddress.ToString());
                    ini.WriteINI(sect, "Slot", cio.slotLocate.ToString());
                    ini.WriteINI(sect, "Description", cio.module.ioDescr);
                    ini.WriteINI(sect, "AICh", cio.module.aiCh.ToString());
                    ini.WriteINI(sect, "AOCh", cio.module.aoCh.ToString());
                    ini.WriteINI(sect, "DICh", cio.module.diCh.ToString());
                    ini.WriteINI(sect, "DOCh", cio.module.doCh.ToString());
                    ini.WriteINI(sect, "CFCh", cio.module.cfCh.ToString());
                    ini.WriteINI(sect, "Timeout", cio.useTimeout.ToString());
                    CmdStruct c = cio.module.cmdList;
                    int svc = c.Count;
                    for (int k = 0; k < svc; k++)
                    {
                        String svcSect = sect + "_Service_" + String.Format("{0:00}", k);
                        ServiceCmd svcCmd = cio.module.cmdList[k];
                        ini.WriteINI(svcSect, "ServiceType", svcCmd.serviceType.ToString());
                        ini.WriteINI(svcSect, "ReadCmd", svcCmd.readCmd);
                        ini.WriteINI(svcSect, "ReadRegType", svcCmd.readRegType.ToString());
                        ini.WriteINI(svcSect, "ReadRegOffset", svcCmd.readRegOffset.ToString());
                        ini.WriteINI(svcSect, "ReadDataSize", svcCmd.readRegDataSize.ToString());
                        ini.WriteINI(svcSect, "ReadRegCount", svcCmd.readRegCount.ToString());
                        // Type codes are written as two uppercase hex digits, so 10 becomes "0A".
                        // The loader parses them in base 16.
                        ini.WriteINI(svcSect, "ReadTypeCode", String.Format("{0:X2}", svcCmd.readTypeCode));
                        ini.WriteINI(svcSect, "WriteCmd", svcCmd.writeCmd);
                        ini.WriteINI(svcSect, "WriteRegType", svcCmd.writeRegType.ToString());
                        ini.WriteINI(svcSect, "WriteRegOffset", svcCmd.writeRegOffset.ToString());
                        ini.WriteINI(svcSect, "WriteDataSize", svcCmd.writeRegDataSize.ToString());
                        ini.WriteINI(svcSect, "WriteRegCount", svcCmd.writeRegCount.ToString());
                        ini.WriteINI(svcSect, "WriteTypeCode", String.Format("{0:X2}", svcCmd.writeTypeCode));
                        ini.WriteINI(svcSect, "UpdateInterval", svcCmd.updateInterval.ToString());
                    }
                }
            }
            ini.Save(searchIOPath);
            return true;

        }

        /// <summary>
        /// Rebuilds IOAPI.InterfaceContainer from io.ini, but only when the container is empty. A
        /// filled container is left as it is and the method still returns true. It returns false
        /// only when InterfaceCount is zero or missing. Parse errors and short device names throw
        /// to the caller.
        /// </summary>
        public static bool LoadSearchIOInfo()
        {
            String[] OSPlatform = { "PC", "WINPAC", "XPE", "CE_XPE" };
            String english = String.Empty;
            if (IOAPI.InterfaceContainer.Count == 0)
            {
                INI ini = new INI(searchIOPath, false);
                IOAPI.InterfaceContainer.Clear();
                int itfCnt = 0;
                ini.ReadINI("Driver", "InterfaceCount", "0", ref english);
                itfCnt = Convert.ToInt32(english);
                if (itfCnt == 0) return false;
                // Interface i is later read back as InterfaceContainer[i]. That requires each
                // pass, including uart_Create for serial interfaces, to add exactly one interface,
                // in order.
                for (int i = 0; i < itfCnt; i++)
                {
                    short comPort = 0;
                    short itfType = 0;
                    int baudrate = 115200;
                    byte databit = 8;
                    byte parity = 0;
                    byte stopbit = 1;
                    ini.ReadINI("Interface_" + String.Format("{0:00}", i), "InterfaceType", "0", ref english);
                    itfType = Convert.ToInt16(english);
                    // Interface type 0 is serial and is created with the stored port and framing.
                    // Any other type is created from its IP address only, so comPort and the
                    // serial defaults (115200, 8, parity 0, one stop bit) are what its devices
                    // inherit.
                    if (itfType == 0)
                    {
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Port", "0", ref english);
                        comPort = Convert.ToInt16(english);
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Baudrate", "115200", ref english);
                        baudrate = Convert.ToInt32(english);
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Databit", "8", ref english);
                        databit = Convert.ToByte(english);
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Parity", "0", ref english);
                        // The parity text maps to 0, 1 or 2. Anything unrecognised, including the
                        // default "0", maps to 0.
                        if (english == "None") parity = 0;
                        else if (english == "Odd") parity = 1;
                        else if (english == "Even") parity = 2;
                        else parity = 0;
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Stopbit", "1", ref english);
                        if (english == "One") stopbit = 1;
                        else if (english == "Two") stopbit = 2;
                        else stopbit = 1;
                        IOAPI.uart_Create(comPort, baudrate, databit, parity, stopbit);
                    }
                    else
                    {
                        ini.ReadINI("Interface_" + String.Format("{0:00}", i), "IP", "192.168.0.1", ref english);
                        string ip = english;
                        IOAPI.InterfaceContainer.Add(new ClientInterface { interfaceType = itfType, IP = ip });

                    }
                    ClientInterface itf = IOAPI.InterfaceContainer[i];
                    ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Protocol", "0", ref english);                    
                    itf.useProtocol = Convert.ToInt16(english);
                    ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Checksum", "0", ref english);
                    itf.useChecksum = Convert.ToInt16(english);
                    ini.ReadINI("Interface_" + String.Format("{0:00}", i), "Timeout", "200", ref english);
                    itf.useTimeout= Convert.ToInt16(english);
                    ini.ReadINI("Interface_" + String.Format("{0:00}", i), "DeviceCount", "0", ref english);
                    int devCnt = Convert.ToInt32(english);
                    for (int j = 0; j < devCnt; j++)
                    {
                        String sect = "Interface_" + String.Format("{0:00}", i) + "_Device_" + String.Format("{0:000}", j);
                        // Each device starts with its interface's port, timeout, checksum,
                        // protocol and serial settings. Its own Timeout key then replaces the
                        // inherited timeout, and that key defaults to "0".
                        CIO cio = new CIO();
                        cio.usePort = comPort;
                        cio.useTimeout = itf.useTimeout;
                        cio.useChecksum = itf.useChecksum;
                        cio.useProtocol = itf.useProtocol;
                        cio.useBaudrate = Var.GetBaudIndex(baudrate);
                        cio.useDataBit = databit;
                        cio.useParity = parity;
                        cio.useStopBit = stopbit;
                        ini.ReadINI(sect, "DeviceName", "0", ref english);
                        // Removes the two-character "I-" or "M-" prefix added by SaveSearchIOInfo.
                        // For example, "I-8017" becomes "8017". A missing name reads as "0", which
                        // is too short, so Substring throws.
                        cio.module.ID = english.Substring(2);
                        ini.ReadINI(sect, "Description", "0", ref english);
                        cio.module.ioDescr = english;
                        ini.ReadINI(sect, "IOType", "0", ref english);
                        cio.module.moduleType = Convert.ToInt16(english);
                        ini.ReadINI(sect, "ServiceCount", "0", ref english);
                        cio.module.serviceCnt = Convert.ToInt16(english);
                        ini.ReadINI(sect, "NetID", "0", ref english);
                        cio.netAddress = Convert.ToInt16(english);
                        ini.ReadINI(sect, "Slot", "0", ref english);
                        cio.slotLocate = Convert.ToInt16(english);
                        ini.ReadINI(sect, "AICh", "0", ref english);
                        cio.module.aiCh = Convert.ToInt16(english);
                        ini.ReadINI(sect, "AOCh", "0", ref english);
                        cio.module.aoCh = Convert.ToInt16(english);
                        ini.ReadINI(sect, "DICh", "0", ref english);
                        cio.module.diCh = Convert.ToInt16(english);
                        ini.ReadINI(sect, "DOCh", "0", ref english);
                        cio.module.doCh = Convert.ToInt16(english);
                        ini.ReadINI(sect, "CFCh", "0", ref english);
                        cio.module.cfCh = Convert.ToInt16(english);
                        ini.ReadINI(sect, "Timeout", "0", ref english);
                        cio.useTimeout = Convert.ToInt16(english);
                        // The list is cleared first, so the device holds only the services read
                        // here.
                        cio.module.cmdList.Clear();
                        CmdStruct c = cio.module.cmdList;
                        // The loop count comes from ServiceCount, not from how many Service
                        // sections the file holds.
                        int svc = cio.module.serviceCnt;
                        for (int k = 0; k < svc; k++)
                        {
                            String svcSect = sect + "_Service_" + String.Format("{0:00}", k);
                            ServiceCmd svcCmd = new ServiceCmd();
                            ini.ReadINI(svcSect, "ServiceType", "0", ref english);
                            svcCmd.serviceType = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "ReadCmd", "0", ref english);
                            svcCmd.readCmd = english;
                            ini.ReadINI(svcSect, "ReadRegType", "0", ref english);
                            svcCmd.readRegType = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "ReadRegOffset", "0", ref english);
                            svcCmd.readRegOffset = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "ReadDataSize", "0", ref english);
                            svcCmd.readRegDataSize = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "ReadRegCount", "0", ref english);
                            svcCmd.readRegCount = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "ReadTypeCode", "0", ref english);
                            // Parsed in base 16 to match the saved format, so "0A" gives 10.
                            svcCmd.readTypeCode = Convert.ToInt16(english, 16);
                            ini.ReadINI(svcSect, "WriteCmd", "0", ref english);
                            svcCmd.writeCmd = english;
                            ini.ReadINI(svcSect, "WriteRegType", "0", ref english);
                            svcCmd.writeRegType = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "WriteRegOffset", "0", ref english);
                            svcCmd.writeRegOffset = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "WriteDataSize", "0", ref english);
                            svcCmd.writeRegDataSize = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "WriteRegCount", "0", ref english);
                            svcCmd.writeRegCount = Convert.ToInt16(english);
                            ini.ReadINI(svcSect, "WriteTypeCode", "0", ref english);
                            svcCmd.writeTypeCode = Convert.ToInt16(english, 16);
                            ini.ReadINI(svcSect, "UpdateInterval", "0", ref english);
                            // UpdateInterval is parsed as an unsigned 32-bit value, so a negative
                            // number throws.
                            svcCmd.updateInterval = Convert.ToUInt32(english);
                            c.Add(svcCmd);
                        }
                        String pluginStr = sect + "_Config";
                        ini.ReadINI(pluginStr, "TOTAL", "0", ref english);
                        int total=Convert.ToInt32(english);

                        // The device is added only after every field and service is set.
                        itf.Add(cio);
                    }
                }
            }
            return true;
        }

        
        /// <summary>
        /// Appends one "Event -&gt;" line to a text file in logPath. The file is named from id and
        /// the current month, day, hour and minute. For example, id "COM1" at 14:07 on 5 March
        /// gives "COM1_Log_3_5_14_7.txt", so events in the same minute share a file. The log folder
        /// must already exist, otherwise StreamWriter throws.
        /// </summary>
        public static void TLog(String id, String eventStr)
        {
            string t, text;
            StreamWriter writer;
            t = DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString();
            text = logPath + id + "_Log_" + t + ".txt";
            writer = new StreamWriter(text, true, System.Text.Encoding.Default);
            if (writer != null)
            {
                writer.WriteLine("Event ->" + eventStr);
            }
            writer.Close();
        }

        /// <summary>
        /// Appends UI text keys and their translations to key and val without clearing either list.
        /// The key list comes from the language folder's &lt;id&gt;.ini, section id, keys TOTAL and
        /// U000 onward. Each translation is read from section LANGUAGE of UI_&lt;language&gt;.ini.
        /// It returns false when modulePath\&lt;id&gt;.ini is missing or TOTAL is "0".
        /// </summary>
        public static bool LoadLanguage(String id, String language, ref ArrayList key, ref ArrayList val)
        {
            string english = string.Empty;
            string sLanguagePath = languagePath + @"UI_English.ini";
            string lPath = String.Empty;
            INI ini;
            FileInfo f = new FileInfo(configPath);
            if (f.Exists)
            {
                ini = new INI(configPath, true);
                ini.ReadINI("OS", "language", "0", ref english);
                // When config.ini exists and has no OS language, "English" replaces the language
                // argument. Any other stored value only means the argument is kept.
                if (english == "0") language = "English";
            }
            if (language == "") language = "English";
            lPath = languagePath + @"UI_" + language + ".ini";
            f = new FileInfo(lPath);
            // A missing UI file for the chosen language falls back to UI_English.ini.
            if (!f.Exists) lPath = sLanguagePath;

            f = new FileInfo(modulePath + id + ".ini");
            if (f.Exists)
            {
                INI lanIni = new INI(languagePath + id + ".ini", false);
                lanIni.ReadINI(id, "TOTAL", "0", ref english);
                if (english == "0") return false;
                else
                {
                    int total = Convert.ToInt32(english);
                    string item = String.Empty;
                    string ch=string.Empty;
                    INI uiIni = new INI(lPath, false);
                    for (int i = 0; i < total; i++)
                    {
                        // Entries read as "0" are skipped. A translation not found is added as
                        // "0". For example, TOTAL 2 with U000=Start and U001=Stop adds Start and
                        // Stop to key, and their LANGUAGE values to val, at the same indexes.
                        lanIni.ReadINI(id, "U" + String.Format("{0:000}", i), "0", ref english);
                        item = english;
                        if (item != "0")
                        {
                            key.Add(item);
                            uiIni.ReadINI("LANGUAGE", item, "0", ref ch);
                            val.Add(ch);
                        }
                    }
                    return true;
                }
            }else
                return false;
        }

        /// <summary>
        /// Appends every name listed in List.ini (keys L000 onward, TOTAL entries) to list.
        /// currentIndex becomes the position of the name equal to config.ini's OS language, or the
        /// last such position if it appears twice. currentIndex is left unchanged when no name
        /// matches. The result is always true.
        /// </summary>
        public static bool LoadLanguageList(ref ArrayList list,ref int currentIndex)
        {
            INI ini;
            String english = String.Empty;
            String tmp = String.Empty;
            ini = new INI(configPath, true);
            ini.ReadINI("OS", "language", "0", ref tmp);
                INI languageIni = new INI(languagePath + "List.ini", true);
                languageIni.ReadINI("LANGUAGE", "TOTAL", "0", ref english);
                // i counts down the remaining entries while j counts up the key number. For
                // example, TOTAL 3 reads L000, L001 and L002.
                for (int i = Convert.ToInt32(english), j = 0; i > 0; i--, j++)
                {
                    languageIni.ReadINI("LANGUAGE", "L" + String.Format("{0:000}", j), "0", ref english);
                    if (english == tmp)
                    {
                        currentIndex = j;
                    }
                    list.Add(english);
                }           
            return true;
        }

        /// <summary>
        /// Adds a non-empty language to List.ini when it is missing, then writes the module's key
        /// list and its translations. This part runs only if modulePath\&lt;id&gt;.ini exists and
        /// its LANGUAGE flag is not "SAVED", unless needSave forces it. An empty language becomes
        /// "English" without List.ini being read or changed.
        /// </summary>
        public static bool SaveUILanguage(String id, String language,ArrayList key, ArrayList val,bool needSave)
        {
            String english = String.Empty;
            bool isExist = false;
            if (language == "") language = "English";
            else
            {
                INI listIni = new INI(languagePath + "List.ini", true);
                listIni.ReadINI("LANGUAGE", "TOTAL", "0", ref english);
                int total = Convert.ToInt32(english);
                for (int i = 0; i < total; i++)
                {
                    listIni.ReadINI("LANGUAGE", "L" + String.Format("{0:000}", i), "0", ref english);
                    if (english == language)
                    {
                        isExist = true;
                        break;
                    }
                }
                // A new language is appended after the last entry. For example, TOTAL 2 adds L002
                // and sets TOTAL to 3.
                if (!isExist)
                {
                    listIni.WriteINI("LANGUAGE", "TOTAL", (total + 1).ToString());
                    listIni.WriteINI("LANGUAGE", "L" + String.Format("{0:000}", total), language);
                }
            }
            INI modIni;
            bool exist = FileUtil.IsFileExist(modulePath + id + ".ini");
            if (exist)
            {
                modIni = new INI(modulePath + id + ".ini", true);
                modIni.ReadINI(id, "LANGUAGE", "NOTSAVED", ref english);
                // The "SAVED" flag makes repeated calls return early. needSave bypasses it so that
                // changed texts are written again.
                if (!needSave && english == "SAVED")  return true;
                INI lanIni = new INI(languagePath + id + ".ini", false);
                // TOTAL is set to the new key count. Old U entries past that count remain in the
                // file, but readers stop at TOTAL.
                lanIni.WriteINI(id, "TOTAL", key.Count.ToString());
                for (int i = 0; i < key.Count; i++)
                {
                    lanIni.WriteINI(id, "U" + String.Format("{0:000}", i), (String)key[i]);
                }
                lanIni.Save("");

                INI uiIni = new INI(languagePath + "UI_" + language + ".ini", false);
                for (int i = 0; i < key.Count; i++)
                {
                    // val must have at least as many entries as key, each a string. Every key is
                    // written as a LANGUAGE entry of the UI file for this language.
                    uiIni.WriteINI("LANGUAGE", (String)key[i], (String)val[i]);
                }
                uiIni.Save("");

                // The module is marked only after both language files are saved, so later calls
                // without needSave skip the writing.
                modIni.WriteINI(id, "LANGUAGE", "SAVED");

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads module ids from section 87K of module_list.ini. TOTAL is parsed as hex, and the
        /// keys are ID00, ID01 and so on. For example, TOTAL "1A" fills 26 entries, ID00 to ID19.
        /// idList must have room for cnt entries. When TOTAL is missing or "0", cnt and idList are
        /// unchanged, and the method still returns true as long as the file exists.
        /// </summary>
        public static bool LoadModuleList(string[] idList, ref int cnt)
        {
            string english = String.Empty;
            INI ini;
            FileInfo f = new FileInfo(modulePath + "module_list.ini");
            if (f.Exists)
            {
                ini = new INI(modulePath + "module_list.ini", false);
                ini.ReadINI("87K", "TOTAL", "0", ref english);
                if (english != "0")
                {
                    cnt = Convert.ToInt32(english,16);
                    for (int i = 0; i < cnt; i++)
                    {
                        ini.ReadINI("87K", "ID" + String.Format("{0:X2}", i), "0", ref english);
                        idList[i] = english;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Copies slot slot's ID and commands from an auto-config file into ID and configCmd, and
        /// returns how many commands were copied. It returns 0, with ID and configCmd unchanged,
        /// when the file is absent or section Slot&lt;slot&gt; has no ID.
        /// </summary>
        public static short GetSlotAutoConfigCmd(String file, int slot, ref String ID,String[] configCmd)
        {
            short total = 0;
            String english = String.Empty;
            // An empty file name means autoConfig.ini. configCmd must hold TOTAL entries. TOTAL is
            // parsed as hex, as SaveSlotAutoConfigCmd writes it.
            if (file == string.Empty) file = autoConfigINI;
            INI ini;
            FileInfo f = new FileInfo(autoConfigPath + file);
            if (f.Exists)
            {
                ini = new INI(autoConfigPath + file, false);
                ini.ReadINI("Slot" + slot.ToString(), "ID", "0", ref english);
                if (english != "0")
                {
                    ID = english;
                    ini.ReadINI("Slot" + slot.ToString(), "TOTAL", "0", ref english);
                    total = Convert.ToInt16(english, 16);
                    // Command keys use two hex digits: C00, C01, and C0A for the eleventh. The
                    // section number is decimal, as in "Slot2".
                    for (int i = 0; i < total; i++)
                    {
                        ini.ReadINI("Slot" + slot.ToString(), "C" + String.Format("{0:X2}", i), "0", ref english);
                        configCmd[i]=english;
                    }                    
                }
            }
            return total;
        }
        /// <summary>
        /// Runs an auto-config file against the slots. For each slot it parses and checks the
        /// stored commands, reads the module name of any module present, and sends the commands
        /// when the name matches. Each slot's result goes into configArr and is reported through
        /// EventCenter.OnAutoConfig. The serial port is opened at 115200, 8 data bits, parity 0,
        /// one stop bit, and closed before returning. The result is whether the file exists, even
        /// if an exception ended the work early.
        /// </summary>
        public static bool LoadAutoConfigCmd(String file)
        {
            short cmdCnt = 0, comPort = 0;
            String english = String.Empty;
            if (file == string.Empty) return false;
            INI ini;
            // WIN32 uses port 0, and the other listed platforms use port 1. Any other platform
            // keeps 0.
            if (Utility.OSPlatform == RunPlatform.WIN32) comPort = 0;
            else if(Utility.OSPlatform == RunPlatform.WINPAC) comPort = 1;
            else if (Utility.OSPlatform == RunPlatform.XPE)   comPort = 1;
            else if (Utility.OSPlatform == RunPlatform.CE_XPE) comPort = 1;
            // A new array replaces any earlier result, so slots not reached in this run stay null.
            configArr = new AutoConfigStruct[Platform.GetSlotCount()];
            FileInfo f = new FileInfo(autoConfigPath + file);
            if (f.Exists)
            {
                try
                {
                    // A non-zero result from uart_Open is treated as failure: no slot is examined,
                    // no event is posted, and the method returns false.
                    if (IOAPI.uart_Open(comPort, 115200, 8, 0, 1) == 0)
                    {
                        ini = new INI(autoConfigPath + file, false);
                        for (short i = 0; i < Platform.GetSlotCount(); i++)
                        {
                            System.Threading.Thread.Sleep(20);
                            AutoConfigStruct aConfig = new AutoConfigStruct();
                            // -1 means no status yet. A slot still at -1 after all checks becomes
                            // SLOTOK before it is posted.
                            aConfig.SlotStatus = -1;
                            ini.ReadINI("Slot" + i.ToString(), "ID", "0", ref english);
                            if (english != "0")
                            {
                                aConfig.ConfigID = english;
                                ini.ReadINI("Slot" + i.ToString(), "TOTAL", "0", ref english);
                                cmdCnt = Convert.ToInt16(english, 16);
                                for (int j = 0; j < cmdCnt; j++)
                                {
                                    ini.ReadINI("Slot" + i.ToString(), "C" + String.Format("{0:X2}", j), "0", ref english);
                                    aConfig.ConfigCmd.Add(english);
                                    String pref1 = String.Empty;
                                    String pref2 = String.Empty;
                                    string configCmd = aConfig.ConfigCmd[j];
                                    // Each stored command is hex text followed by one type letter.
                                    // Its first two digits must decode to @, #, $, ~ or %, and the
                                    // two digits before the letter must decode to ! or >. For
                                    // example, "23AB3ER" decodes "23" to '#', "3E" to '>', and has
                                    // type R.
                                    pref1 = Convert.ToChar(Convert.ToInt16(configCmd.Substring(configCmd.Length - 3, 2), 16)).ToString();
                                    if (pref1 != "!" && pref1 != ">")
                                        aConfig.SlotStatus = AutoConfig.SLOTCMDFORMATERR;
                                    pref2 = Convert.ToChar(Convert.ToInt16(configCmd.Substring(0, 2), 16)).ToString();
                                    if (pref2 != "@" && pref2 != "#" && pref2 != "$" && pref2 != "~"&&pref2 != "%" )
                                        aConfig.SlotStatus = AutoConfig.SLOTCMDFORMATERR;
                                    aConfig.CmdType.Add(configCmd.Substring(configCmd.Length - 1, 1));
                                    // The debug command is the decoded first character, then "00",
                                    // then the undecoded middle text. For example, "23AB3ER" gives
                                    // "#00AB".
                                    String dCmd= (Convert.ToChar(Convert.ToInt16(configCmd.Substring(0, 2), 16)).ToString()+"00" + configCmd.Substring(2, configCmd.Length - 5));
                                    aConfig.DebugCmd.Add(dCmd);
                                    // An empty reply is added now so that index j exists when the
                                    // reply is stored after sending.
                                    aConfig.DebugRec.Add("");
                                    // A slot with a format error marks every command that follows
                                    // it with CMDNOTSUPPORT, including commands that were valid.
                                    if (aConfig.SlotStatus == AutoConfig.SLOTCMDFORMATERR) aConfig.CmdExecuteStatus.Add(AutoConfig.CMDNOTSUPPORT);
                                    else aConfig.CmdExecuteStatus.Add(AutoConfig.CMDNOEXECUTE);
                                }
                            }
                            // Only slots for which Platform.IsSlot is positive are probed. The
                            // others are judged only by whether the file names a module for them.
                            if (Platform.IsSlot(i) > 0)
                            {
                                try
                                {
                                    string idName = String.Empty;
                                    CIO ccIO = new CIO();
                                    // The name query uses fixed settings: address 0, one retry and
                                    // timeout 100, on the slot and port selected here.
                                    ccIO.useBaudrate = 10;
                                    ccIO.useDataBit = 8;
                                    ccIO.useParity = 0;
                                    ccIO.useStopBit = 1;
                                    ccIO.netAddress = 0;
                                    ccIO.retry = 1;
                                    ccIO.useTimeout = 100;
                                    ccIO.slotLocate = i;
                                    ccIO.usePort = comPort;
                                    Platform.ChangeToSlot((byte)i);
                                    // When the name cannot be read (non-zero result), no command
                                    // is sent and the slot keeps its earlier status. So it becomes
                                    // SLOTOK unless a format error was found.
                                    short SearchResult = Protocol.GetModuleName(i, ref ccIO);
                                    if (SearchResult == 0)
                                    {
                                        idName = ccIO.module.ID;
                                        aConfig.ScanedID = ccIO.module.ID;
                                        // Commands run only when the scanned name equals the
                                        // configured ID. Otherwise an empty ConfigID gives
                                        // SLOTEMPTY and any other value gives SLOTWRONGID.
                                        if (aConfig.ConfigID == idName)
                                        {
                                            if (cmdCnt > 0)
                                            {
                                                // Set after a command of type R. The next command is
                                                // then not sent and is used only for the comparison
                                                // below.
                                                bool isMulti = false;
                                                ccIO.module.ID = idName;
                                                ccIO.slotLocate = i;
                                                ccIO.usePort = comPort;
                                                ccIO.useProtocol = 0;
                                                ccIO.useTimeout = 200;
                                                ccIO.useChecksum = 0;
                                                for (int j = 0; j < cmdCnt; j++)
                                                {
                                                    string tmpRec = String.Empty;
                                                    short iport = 0;
                                                    short response = 0;
                                                    CmdDebug cdb = new CmdDebug("Slot_" + i.ToString() + "_Cmd_" + j.ToString());
                                                    try{
                                                    // When a send is skipped, the command's status and
                                                    // reply stay as they were, and SearchResult keeps
                                                    // the previous command's value.
                                                    if (!isMulti)
                                                    {
                                                        Platform.ChangeToSlot((byte)i);                                                        
                                                        SearchResult = IOAPI.doDCONCmd(ccIO, cdb, ref iport, aConfig.DebugCmd[j], ref tmpRec, ref response);
                                                    }
                                                    }catch (Exception exm) {
                                                        String msg = "SendCmd Exception " + j.ToString() + "  " + aConfig.DebugCmd[j] + "  "+isMulti+"  "+exm.Message;
                                                        Console.WriteLine(msg);                                                        
                                                        // A send that failed counts as a port error.
                                                        SearchResult = 12;
                                                    }
                                                    if (!isMulti)
                                                    {
                                                        aConfig.DebugRec[j] = tmpRec;                                                        
                                                        switch (SearchResult)
                                                        {
                                                            case 0:
                                                                // A zero result still fails when the reply starts
                                                                // with "?" or is a lone "!". Any other reply marks
                                                                // the command CMDOK.
                                                                if (tmpRec.Substring(0, 1) == "?")
                                                                {
                                                                    aConfig.CmdExecuteStatus[j] = AutoConfig.CMDFAILED;                                                                    
                                                                    aConfig.SlotStatus = AutoConfig.SLOTCMDFAIL;                                                                    
                                                                }
                                                                else if (tmpRec.Substring(0, 1) == "!" && tmpRec.Length == 1)
                                                                {
                                                                    aConfig.SlotStatus = AutoConfig.SLOTCMDFAIL;
                                                                    aConfig.CmdExecuteStatus[j] = AutoConfig.CMDFAILED;
                                                                }
                                                                else {                                                                                
                                                                    aConfig.CmdExecuteStatus[j] = AutoConfig.CMDOK;                                                                    
                                                                }
                                                                break;
                                                            case 12:
                                                                aConfig.CmdExecuteStatus[j] = AutoConfig.CMDFAILED;                                                                
                                                                aConfig.SlotStatus = AutoConfig.SLOTCMDFAIL;
                                                                break;
                                                            case 15:
                                                                aConfig.CmdExecuteStatus[j] = AutoConfig.CMDNORESPONSE;                                                                
                                                                aConfig.SlotStatus = AutoConfig.SLOTCMDFAIL;
                                                                break;
                                                            case 17:
                                                                aConfig.CmdExecuteStatus[j] = AutoConfig.CMDCHECKSUMERROR;
                                                                aConfig.SlotStatus = AutoConfig.SLOTCMDFAIL;
                                                                break;
                                                            // This result leaves both the command status and the
                                                            // slot status unchanged.
                                                            case 16:
                                                                //ignore
                                                                break;
                                                        }
                                                    }
                                                    // The first command never changes the flow. From the
                                                    // second command on, type R skips the next send.
                                                    // That skipped command's text after three characters
                                                    // is compared with the previous reply after one
                                                    // character. For example, reply "!AB" and debug
                                                    // command "#00AB" both give "AB", so the four
                                                    // commands after it are passed over as well. A sent
                                                    // command of type P that returned 0 passes over the
                                                    // next two. Passed-over commands keep their
                                                    // CMDNOEXECUTE or CMDNOTSUPPORT status.
                                                    if (j > 0)
                                                    {
                                                        if (aConfig.CmdType[j] == "R" && !isMulti)
                                                        {                                                            
                                                            isMulti = true;
                                                        }
                                                        else if (isMulti)
                                                        {
                                                            isMulti = false;
                                                            String s1 = aConfig.DebugRec[j - 1].Substring(1);
                                                            String s2 = aConfig.DebugCmd[j].Substring(3);
                                                            if (s1 == s2) j += 4;
                                                        }
                                                        else if (aConfig.CmdType[j] == "P" && !isMulti)
                                                        {
                                                            if (SearchResult == 0)
                                                            {
                                                                j += 2;
                                                            }
                                                        }
                                                        else
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                        }else{
                                            if(aConfig.ConfigID==String.Empty)
                                                aConfig.SlotStatus = AutoConfig.SLOTEMPTY;
                                            else
                                                aConfig.SlotStatus = AutoConfig.SLOTWRONGID;
                                        }
                                    }
                                    
                                }catch(IOException){
                                    // An IOException while probing or sending is only logged. The
                                    // slot is still stored and reported with whatever status it
                                    // reached.
                                    Console.WriteLine("Exception ccxxffgg");
                                }
                            }
                            else
                            {
                                // With no module in the slot, a configured ID means the module is
                                // missing (SLOTLOSTIO), and no configured ID means the slot is as
                                // expected (SLOTOK).
                                if (aConfig.ConfigID != String.Empty)
                                {
                                    aConfig.SlotStatus = AutoConfig.SLOTLOSTIO;
                                }
                                else if (aConfig.ConfigID == String.Empty)
                                {
                                    aConfig.SlotStatus = AutoConfig.SLOTOK;
                                }
                            }
                            try
                            {
                                System.Threading.Thread.Sleep(20);
                                if (aConfig.SlotStatus == -1) aConfig.SlotStatus = AutoConfig.SLOTOK;
                                configArr[i] = aConfig;
                                // Handlers receive each slot as soon as it is finished. An
                                // exception from a handler is logged and does not stop the
                                // remaining slots.
                                EventCenter.OnAutoConfig(i, aConfig);
                            }
                            catch(Exception exm){Console.WriteLine("OnAutoConfig Exception "+exm.Message);}
                        }
                    }
                    else
                    {
                        Console.WriteLine("Open Comport {0} failed ", comPort);
                        IOAPI.uart_Close(comPort);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any other exception ends the slot loop. Slots not yet reached stay null in
                    // configArr, and the port is still closed below.
                    EventCenter.Raise("Exception to load " + autoConfigPath + file + e.Message, "Can not load auto configuration commands ");
                }
                IOAPI.uart_Close(comPort);
            }
            return f.Exists;
        }

        /// <summary>
        /// Builds display lines from an auto-config file: "SYSTEM_UNIT = " and "COMMENTS = "
        /// followed by their values ("0" when absent), then "Slot&lt;n&gt;=&lt;id&gt;" for each
        /// slot with an ID. For example, slot 3 holding 8017 adds "Slot3=8017". A missing file
        /// gives an empty list, and an exception keeps the lines collected so far.
        /// </summary>
        public static List<String> LoadConfigComments(String file)
        {
            String english = String.Empty;
            List<String> fileComments = new List<string>();
            FileInfo f = new FileInfo(autoConfigPath + file);
            if (f.Exists)
            {
                try
                {
                    INI ini = new INI(autoConfigPath + file, false);
                    ini.ReadINI("SYSTEM", "UNIT", "0", ref english);
                    fileComments.Add("SYSTEM_UNIT = "+english);
                    ini.ReadINI("COMMENTS", "Description", "0", ref english);
                    fileComments.Add("COMMENTS = "+english);
                    for (short i = 0; i < Platform.GetSlotCount(); i++)
                    {
                        // Waits 20 ms before reading each slot, as LoadAutoConfigCmd does.
                        System.Threading.Thread.Sleep(20);
                        ini.ReadINI("Slot" + i.ToString(), "ID", "0", ref english);
                        if(english!="0")
                            fileComments.Add("Slot"+i.ToString()+"="+english);
                    }
                }
                catch (Exception e)
                {
                    EventCenter.Raise("Exception to load " + autoConfigPath + file + e.Message, "Can not load auto configuration commands ");
                }                
            }
            return fileComments;
        }


        /// <summary>
        /// Writes configArr back to an auto-config file, with an empty name meaning autoConfig.ini.
        /// Slots that are null or have no commands are not written. For each other slot, its
        /// comment pairs go to Slot&lt;n&gt;_Comments, and its ID, hex TOTAL and C00 onward go to
        /// Slot&lt;n&gt;.
        /// </summary>
        public static void SaveSlotAutoConfigCmd(String file)
        {
            if (file == string.Empty) file = autoConfigINI;
            try
            {
                INI ini = new INI(autoConfigPath + file, false);
                for (int j = 0; j < configArr.Length; j++)
                {
                    if (configArr[j] != null)
                    {
                        if (configArr[j].ConfigCmd.Count > 0)
                        {
                            int i = 0;
                            for (;i<configArr[j].ConfigDescrName.Count;i++)
                            {
                                // ConfigDescr must have at least as many entries as
                                // ConfigDescrName. Each name becomes a key whose value is the
                                // matching description.
                                ini.WriteINI("Slot" + j.ToString()+"_Comments", configArr[j].ConfigDescrName[i],configArr[j].ConfigDescr[i]);
                            }
                            ini.WriteINI("Slot" + j.ToString(), "ID", configArr[j].ConfigID);
                            // TOTAL is written as two hex digits, so 12 commands give "0C". This
                            // matches the base-16 parse in both readers.
                            ini.WriteINI("Slot" + j.ToString(), "TOTAL", String.Format("{0:X2}", configArr[j].ConfigCmd.Count));
                            i = 0;
                            for (; i < configArr[j].ConfigCmd.Count; i++)
                            {
                                ini.WriteINI("Slot" + j.ToString(), "C" + String.Format("{0:X2}", i), configArr[j].ConfigCmd[i]);
                            }
                        }
                    }
                }
                ini.Save(file);
            }
            catch (Exception e)
            {
                // Failures, including a configArr that LoadAutoConfigCmd never allocated, are
                // reported with the full path instead of being thrown.
                EventCenter.Raise("Exception to save " + autoConfigPath + file + " " +e.Message, "SaveSlotAutoConfigCmd failed");
            }
        }
    }
}
