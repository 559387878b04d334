/*
 * Builds a CSV that marks which modules have a matching ".cs" file. GetUtilitySupportedModuleList
 * reads module names from the folder in Document.modulePath. UpdateModbusRegisterSupportModuleList
 * compares those names with the files in Document.logPath and writes one row per module through
 * Log. SearchComportOption is a separate set of serial search settings whose constructor fills in
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LANNOTRA
{
    public partial class ModTable
    {
        //Maintain List by order of ModbusReferenceTable Files.
        static private List<UInt16> ModbusRefAddr = new List<UInt16>();


        #region File Scan

        static List<string> GetUtilitySupportedModuleList()
        {
            string modulePath = Document.modulePath;

            List<string> moduleList = new List<string>();

            List<FileInfo> finfo = LANNOTRA.FileUtil.FileList(modulePath);


            foreach (FileInfo f in finfo)
            {
                string [] s = f.Name.Split('.');

                // Only names containing a dot and not starting with "8" are kept, so "7017.xml"
                // yields "7017" while "8017.xml" and "README" are skipped.
                if (s.Length > 1 && f.Name.Substring (0,1)!= "8")
                {
                    // Only the text before the first dot is kept, so "7017.a" and "7017.b" both
                    // add "7017", and that module then gets two CSV rows.
                    moduleList.Add(s[0]);
                }

            }


            return moduleList;
        }

        public static void UpdateModbusRegisterSupportModuleList()
        {
            string logPath = Document.logPath;

            List<string> lines = new List<string>();


            List<string> moduleList = GetUtilitySupportedModuleList();

            List<FileInfo> finfo = LANNOTRA.FileUtil.FileList(logPath);

            bool Found = false;
            foreach (string s in moduleList)
            {
                // Found is reset for each module, so only the first matching ".cs" file in the log
                // folder adds a Supported row and later matches are ignored.
                Found = false;
                foreach (FileInfo f in finfo)
                {
                    string[] s1 = f.Name.Split('.');

                    if (s1.Length > 1)
                    {
                        // Only the second dot-separated part is tested, so "7017.cs.bak" also
                        // counts as a match for "7017".
                        if (s1[1] == "cs")
                            if (!Found)
                            {
                                if (s1[0] == s)
                                {
                                    // The date uses the current culture's short date format.
                                    lines.Add(s + ", Supported ," + f.LastWriteTime.ToShortDateString()); //文字檔是用 ","分開，因此以csv格式輸出
                                    Found = true;
                                }
                            }
                    }
                }

                if (!Found)
                    lines.Add(s + ", Not Supported ," );
            }

            Log log = new Log(logPath, "modbus_support_table.csv");
            log.OpenOverwrite("模組名稱,支援狀態, 支援日期");
            log.Overwrite(lines);
        }

        #endregion

    }

    public class SearchComportOption
    {
        /// <summary>
        /// The defaults are port 1, addresses 0 to 255, DCON with no checksum, N81 framing and no
        /// RTS handling.
        /// </summary>
        public SearchComportOption()
        {
            this.portNumber = 1;
            this.startAddress = 0;
            this.endAddress = 255;
            this.useTimeout = 300;
            this.noChecksum = true;
            this.needChecksum = false;
            this.useDCON = true;
            this.useRTU = false;
            this.useASCII = false;
            this.useN81 = true;
            this.useN82 = false;
            this.useEven = false;
            this.useOdd = false;
            this.needRTSToggle = false;
            this.needSetRTS = false;

            // Two baud rate entries are stored in this order as boxed integers in an untyped
            // ArrayList.
            baudrate.Add(10);
            baudrate.Add(6);
        }

        #region [ Public property ]

        public Int16 portNumber;
        public Int16 startAddress;
        public Int16 endAddress;
        public Int16 useTimeout;
        public bool noChecksum;
        public bool needChecksum;
        public bool useDCON;
        public bool useRTU;
        public bool useASCII;

        public bool useN81;
        public bool useN82;
        public bool useEven;
        public bool useOdd;
        public bool needRTSToggle;
        public bool needSetRTS;
        public System.Collections.ArrayList baudrate = new System.Collections.ArrayList();

        #endregion
    }
}
