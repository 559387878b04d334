/*
 * Checks Document's file helpers against the program's own files: the auto-config folder setting
 * in config.ini, module definition INIs under modulePath, the module list, per-id log files,
 * language files, slot auto-config files, the Modbus support table and OffLineIO's string and byte
 * helpers. Tests that write into shared folders wrap those files in Restore. Tests that save slot
 * files point autoConfigPath at a scratch folder and set the old path back in finally. Event
 * checks clear Bench.Events first, so only the events of the step under test are counted.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Hardware;
using LANNOTRA;
using Xunit;

namespace Tests
{
    public class DocumentFileTests
    {
        [Fact]
        public void AutoConfigFolderIsKeptInConfigIni()
        {
            using (new Restore(Bench.ConfigIni))
            {
                // The setting goes into config.ini, which Restore puts back after the block.
                Assert.True(Document.SetAutoConfigPath("/data/auto/"));
                Assert.Equal("/data/auto/", Document.GetAutoConfigPath());
            }
        }

        [Fact]
        public void LoadModuleINIReadsTheDefinitionOfType1ModulesUnderTheirSevenName()
        {
            CIO io = new CIO();
            // With moduleType 1 the lookup for 8017 succeeds and gives the definition's 8 channels
            // and description.
            io.module.moduleType = 1;
            Assert.True(Document.LoadModuleINI("8017", ref io));
            Assert.Equal(8, io.module.aiCh);
            Assert.Equal("8-channel analog input", io.module.ioDescr);
        }

        [Fact]
        public void LoadModuleINIMapsTheSlashNameAndRefusesModulesWithoutDescriptionOrFile()
        {
            CIO io = new CIO();
            // A slash is a path separator, so this name has to be mapped before a file is looked
            // up; the mapped definition has 16 channels.
            Assert.True(Document.LoadModuleINI("8017H/HS", ref io));
            Assert.Equal(16, io.module.aiCh);

            string file = Document.modulePath + "NODESC.ini";
            using (new Restore(file))
            {
                // A section with a channel count but no description: loading fails and leaves "NOT
                // SUPPORTED Module" in ioDescr.
                File.WriteAllText(file, "[NODESC]\nAI_CHANNEL_COUNT=2\n");
                Assert.False(Document.LoadModuleINI("NODESC", ref io));
                Assert.Equal("NOT SUPPORTED Module", io.module.ioDescr);
            }
            // Cleared so the check below sees only the event for the missing file.
            Bench.Events.Clear();
            Assert.False(Document.LoadModuleINI("NOSUCH", ref io));
            Assert.Contains(Bench.Events, e => e.StartsWith("Not Supported Module NOSUCH"));
        }

        [Fact]
        public void SaveModuleINIUpdatesAnExistingFileOnceAndReportsAMissingOne()
        {
            string file = Document.modulePath + "SAVETEST.ini";
            CIO io = new CIO();
            io.module.aiCh = 4;
            io.module.ioDescr = "four inputs";
            using (new Restore(file))
            {
                Bench.Events.Clear();
                // With no file yet, the save does not create one: it returns false, raises one
                // event, and the file stays absent.
                Assert.False(Document.SaveModuleINI("SAVETEST", io));
                Assert.Single(Bench.Events);
                Assert.False(Document.FileExist(file));

                // An empty file is enough for the save to go ahead.
                File.WriteAllText(file, "");
                Assert.True(Document.SaveModuleINI("SAVETEST", io));
                // A second save must not list the id twice: TOTAL stays 1 and M001 reads back as
                // the "none" default.
                Assert.True(Document.SaveModuleINI("SAVETEST", io));
                Assert.Equal("1", Bench.Read(file, "MODULE", "TOTAL"));
                Assert.Equal("SAVETEST", Bench.Read(file, "MODULE", "M000"));
                Assert.Equal("none", Bench.Read(file, "MODULE", "M001"));
                CIO back = new CIO();
                // Loading the file back shows that the saved channel count and description land
                // where LoadModuleINI reads them.
                Assert.True(Document.LoadModuleINI("SAVETEST", ref back));
                Assert.Equal(4, back.module.aiCh);
                Assert.Equal("four inputs", back.module.ioDescr);
            }
        }

        [Fact]
        public void LoadModuleListReadsTheHexCountOfIDs()
        {
            string[] ids = new string[16];
            int cnt = 0;
            // cnt comes back as 2, so only ids[0] and ids[1] are compared; the caller sizes the
            // array.
            Assert.True(Document.LoadModuleList(ids, ref cnt));
            Assert.Equal(2, cnt);
            Assert.Equal(new[] { "87017", "87017Z" }, ids.Take(2));
        }

        [Fact]
        public void TLogAppendsEventsToTheIdsLogFile()
        {
            Document.TLog("TLOGTEST", "first");
            Document.TLog("TLOGTEST", "second");
            // The wildcard matches every log file for this id whatever follows _Log_. All of them
            // are read and deleted before the asserts, so a failing assert leaves no files behind.
            string[] files = Directory.GetFiles(Bench.App + "/log_report", "TLOGTEST_Log_*.txt");
            string text = String.Concat(files.Select(File.ReadAllText));
            foreach (string f in files) File.Delete(f);
            Assert.Contains("Event ->first", text);
            Assert.Contains("Event ->second", text);
        }

        [Fact]
        public void LoadLanguageFallsBackToEnglishTexts()
        {
            ArrayList key = new ArrayList(), val = new ArrayList();
            // A language with no texts of its own still succeeds and yields the English keys and
            // texts in file order.
            Assert.True(Document.LoadLanguage("87017", "Klingon", ref key, ref val));
            Assert.Equal(new object[] { "CONFIGURATION", "CHANNEL_ENABLE" }, key.ToArray());
            Assert.Equal(new object[] { "Configuration", "Channel enable" }, val.ToArray());
            // An unknown module id fails, even for English.
            Assert.False(Document.LoadLanguage("NOSUCH", "English", ref key, ref val));
        }

        [Fact]
        public void SaveUILanguageListsTheLanguageOnceAndHonoursTheSavedFlag()
        {
            string lang = Bench.App + @"\language\";
            string module = Document.modulePath + "LANGTEST.ini";
            // Covers every file that SaveUILanguage and LoadLanguageList write, so each one is put
            // back or removed afterwards.
            using (new Restore(lang + "List.ini", lang + "LANGTEST.ini", lang + "UI_Deutsch.ini", module))
            {
                // The module INI needs its section, where SaveUILanguage writes LANGUAGE=SAVED.
                File.WriteAllText(module, "[LANGTEST]\n");
                ArrayList key = new ArrayList { "CONFIGURATION" }, val = new ArrayList { "Einstellung" };
                Assert.True(Document.SaveUILanguage("LANGTEST", "Deutsch", key, val, false));
                // With the flag false, the text saved first stays in place: UI_Deutsch.ini still
                // reads Einstellung below, not Anders.
                Assert.True(Document.SaveUILanguage("LANGTEST", "Deutsch", key, new ArrayList { "Anders" }, false));
                Assert.Equal("SAVED", Bench.Read(module, "LANGTEST", "LANGUAGE"));

                ArrayList list = new ArrayList(), texts = new ArrayList();
                int current = -1;
                Assert.True(Document.LoadLanguageList(ref list, ref current));
                // Two saves list Deutsch once, after English.
                Assert.Equal(new object[] { "English", "Deutsch" }, list.ToArray());
                Assert.True(Document.LoadLanguage("LANGTEST", "Deutsch", ref key, ref texts));
                Assert.Equal("Einstellung", Bench.Read(lang + "UI_Deutsch.ini", "LANGUAGE", "CONFIGURATION"));

                // With the flag true, the stored text is overwritten.
                Assert.True(Document.SaveUILanguage("LANGTEST", "Deutsch", new ArrayList { "CONFIGURATION" }, new ArrayList { "Anders" }, true));
                Assert.Equal("Anders", Bench.Read(lang + "UI_Deutsch.ini", "LANGUAGE", "CONFIGURATION"));
            }
        }

        [Fact]
        public void SlotAutoConfigFileRoundTripsWithAHexTotal()
        {
            string saved = Document.autoConfigPath;
            // The scratch folder keeps the saved file out of the real auto-config folder; finally
            // puts the old path back.
            Document.autoConfigPath = Bench.Scratch();
            try
            {
                // Eight empty slots; configArr holds commands for slot 2 only, and the other
                // entries stay null.
                Backplane.Install(new Module[8]);
                AutoConfigStruct slot2 = new AutoConfigStruct { ConfigID = "87017" };
                // i is formatted in hex, so for i = 15 the command is 247CFR0821W, which is
                // checked after reading back.
                for (int i = 0; i < 16; i++) slot2.ConfigCmd.Add(String.Format("247C{0:X}R0821W", i));
                Document.configArr = new AutoConfigStruct[8];
                Document.configArr[2] = slot2;
                Document.SaveSlotAutoConfigCmd("saved.ini");

                string id = String.Empty;
                string[] cmds = new string[16];
                // The count read back for slot 2 is 16, which survives the hex TOTAL written by
                // the save.
                Assert.Equal(16, Document.GetSlotAutoConfigCmd("saved.ini", 2, ref id, cmds));
                Assert.Equal("87017", id);
                Assert.Equal("247CFR0821W", cmds[15]);
                // Slot 3 has no section, so no commands are read and the count is 0.
                Assert.Equal(0, Document.GetSlotAutoConfigCmd("saved.ini", 3, ref id, cmds));
                // After the two zero entries, the comments hold one Slot2=87017 line for the one
                // filled slot.
                Assert.Equal(new[] { "SYSTEM_UNIT = 0", "COMMENTS = 0", "Slot2=87017" }, Document.LoadConfigComments("saved.ini"));
            }
            finally
            {
                Document.autoConfigPath = saved;
            }
        }

        [Fact]
        public void ModbusSupportTableMarksModulesWithARegisterFile()
        {
            string log = Document.logPath;
            // Restore removes the created .cs file and the table, or writes the earlier ones back.
            using (new Restore(log + "7017.cs", log + "modbus_support_table.csv"))
            {
                // An empty file named after the module is enough for 7017 to be marked Supported.
                File.WriteAllText(log + "7017.cs", "");
                ModTable.UpdateModbusRegisterSupportModuleList();
                string[] rows = File.ReadAllLines(log + "modbus_support_table.csv");
                // The first row is the header, kept exactly as written.
                Assert.Equal("模組名稱,支援狀態, 支援日期", rows[0]);
                Assert.StartsWith("7017, Supported ,", rows.Single(r => r.StartsWith("7017")));
                Assert.Contains("module_list, Not Supported ,", rows);
                // No row starts with 8, so ids that begin with 8 are left out of the table.
                Assert.DoesNotContain(rows, r => r.StartsWith("8"));
            }
        }

        [Fact]
        public void TextHelpersConvertBetweenStringsAndBytes()
        {
            // Str2Arr gives two bytes per character, low byte first, so A becomes 0x41 then 0.
            Assert.Equal(new byte[] { 0x41, 0, 0x42, 0 }, OffLineIO.Str2Arr("AB"));
            // Str2AscArr gives one byte per character; é has no ASCII code and becomes 0x3F, the
            // question mark.
            Assert.Equal(new byte[] { 0x41, 0x3F }, OffLineIO.Str2AscArr("Aé"));
            // Arr2Str reverses Str2Arr, so the text comes back unchanged.
            Assert.Equal("$01M", OffLineIO.Arr2Str(OffLineIO.Str2Arr("$01M")));
        }
    }
}
