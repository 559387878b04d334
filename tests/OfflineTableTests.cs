/*
 * Checks OffLineIO's per-slot tables. AutoConfigCmd and AutoConfigTitle hold each slot's command
 * strings and their titles, and slotID holds the module id loaded there. GetOffLineIO fills a slot
 * from the module's definition, RemoveOfflineIO empties it, and GetCmd, UpdateCmd and SetCmd find
 * and change entries by title. The later tests save a table as a slot or remote INI file and load
 * it back. The tables are static, so each test empties its slot with RemoveOfflineIO before
 * loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOTRA;
using Xunit;

namespace Tests
{
    /// <summary>A slot's offline command table and the configuration files saved from it.</summary>
    public class OfflineTableTests
    {
        /// <summary>
        /// Sets only the ID, channel count and slot; the other CIO fields keep their defaults.
        /// </summary>
        static CIO Module(string id, short aiCh, short slot)
        {
            CIO io = new CIO { slotLocate = slot };
            io.module.ID = id;
            io.module.aiCh = aiCh;
            return io;
        }

        [Fact]
        public void GetOffLineIOLoadsOncePerModule()
        {
            // Empties the slot so the first load below counts as new.
            OffLineIO.RemoveOfflineIO(1);
            Assert.True(OffLineIO.GetOffLineIO(Module("87017", 8, 1)));
            // 8 channels give 10 entries, and entry 9 is CH7_TYPE, so two entries come before the
            // channel ones.
            Assert.Equal(10, OffLineIO.AutoConfigCmd[1].Count);
            Assert.Equal("CH7_TYPE", OffLineIO.AutoConfigTitle[1][9]);
            // The same id in the same slot is not reloaded, and the call returns false.
            Assert.False(OffLineIO.GetOffLineIO(Module("87017", 8, 1)));
            // A different id replaces the table: 20 channels give 22 entries, and the last one,
            // for channel 19, writes the channel number in hex as 13.
            Assert.True(OffLineIO.GetOffLineIO(Module("87017Z", 20, 1)));
            Assert.Equal(22, OffLineIO.AutoConfigCmd[1].Count);
            Assert.Equal("247C13R0821W", OffLineIO.AutoConfigCmd[1][21]);
            Bench.Events.Clear();
            // 8017H_HS gives no table: the call returns false and raises one event.
            Assert.False(OffLineIO.GetOffLineIO(Module("8017H_HS", 16, 1)));
            Assert.Single(Bench.Events);
            // Removal leaves an empty list and an empty id rather than null.
            OffLineIO.RemoveOfflineIO(1);
            Assert.Empty(OffLineIO.AutoConfigCmd[1]);
            Assert.Equal("", OffLineIO.slotID[1]);
        }

        [Fact]
        public void GetOffLineIORewritesTheBaudCodeOfRemoteModules()
        {
            // The two first commands differ only in 00 for remoteProtocol 0 and 02 for
            // remoteProtocol 1.
            CIO io = Module("7017", 8, 0);
            io.isRemote = true;
            OffLineIO.RemoveOfflineIO(0);
            OffLineIO.GetOffLineIO(io);
            Assert.Equal("250108060021W", OffLineIO.AutoConfigCmd[0][0]);
            // Each protocol change needs RemoveOfflineIO first, because a reload of the same id is
            // skipped.
            io.remoteProtocol = 1;
            OffLineIO.RemoveOfflineIO(0);
            OffLineIO.GetOffLineIO(io);
            Assert.Equal("250108060221W", OffLineIO.AutoConfigCmd[0][0]);
        }

        [Fact]
        public void CommandsAreFoundUpdatedAndSetByTitle()
        {
            CIO io = Module("87017", 8, 2);
            OffLineIO.RemoveOfflineIO(2);
            OffLineIO.GetOffLineIO(io);
            int index = 0;
            // index returns the position in the table: CH3_TYPE sits at 5, that is 2 leading
            // entries plus 3.
            Assert.Equal("247C3R0821W", OffLineIO.GetCmd(2, "CH3_TYPE", ref index));
            Assert.Equal(5, index);
            Assert.Equal("", OffLineIO.GetCmd(2, "NOSUCH", ref index));
            // A missing title gives an empty string and index -1.
            Assert.Equal(-1, index);

            Bench.Events.Clear();
            // An unknown title raises the "Command not find error" event and changes nothing;
            // entry 9 still holds the default CH7_TYPE command.
            Assert.Equal("", OffLineIO.UpdateCmd(io, 0, 2, ref index, "NOSUCH", "x"));
            Assert.Equal("NOSUCH: Command not find error", Bench.Events.Single());
            Assert.Equal("247C7R0821W", OffLineIO.AutoConfigCmd[2][9]);
            // UpdateCmd replaces the whole entry with the given text and returns that text.
            Assert.Equal("23303ER", OffLineIO.UpdateCmd(io, 0, 2, ref index, "CH7_TYPE", "23303ER"));
            // SetCmd with 23 and 31 turns 23303ER into 23313ER and answers >.
            Assert.Equal(">", OffLineIO.SetCmd(io, 0, 2, ref index, "23", "CH7_TYPE", "31"));
            Assert.Equal("23313ER", OffLineIO.AutoConfigCmd[2][9]);

            // With 10 as the address the replies carry 0A: !0A when the 24 command is stored.
            Assert.Equal("!0A", OffLineIO.SetCmd(io, 10, 2, ref index, "24", "CH0_TYPE", "7C0R0A"));
            Assert.Equal("247C0R0A21W", OffLineIO.AutoConfigCmd[2][2]);
            Bench.Events.Clear();
            // The 25 command is refused with ?0A; the table keeps 247C0R0A21W, and an event
            // starting "1 2 :: CH0_TYPE" is raised.
            Assert.Equal("?0A", OffLineIO.SetCmd(io, 10, 2, ref index, "25", "CH0_TYPE", "7C0R0B"));
            Assert.Equal("247C0R0A21W", OffLineIO.AutoConfigCmd[2][2]);
            Assert.StartsWith("1 2 :: CH0_TYPE", Bench.Events.Last());
            // An unknown title also answers ?0A.
            Assert.Equal("?0A", OffLineIO.SetCmd(io, 10, 2, ref index, "24", "NOSUCH", "7C0R0B"));

            // From the entry 247C1R0821W it keeps 7C1R08 and puts $ and the address 0x12, written
            // as 12, in front.
            Assert.Equal("$127C1R08", OffLineIO.SearchOfflineCmd(new CIO { netAddress = 0x12, module = io.module }, "CH1_TYPE"));
        }

        [Fact]
        public void UpdateDelayCmdAddsAndRemovesOnePairedEntry()
        {
            OffLineIO.RemoveOfflineIO(3);
            OffLineIO.GetOffLineIO(Module("87017", 8, 3));
            // Called twice with true, yet only one entry is added: both lists go from 10 to 11.
            OffLineIO.UpdateDelayCmd(3, true);
            OffLineIO.UpdateDelayCmd(3, true);
            Assert.Equal(11, OffLineIO.AutoConfigTitle[3].Count);
            Assert.Equal(11, OffLineIO.AutoConfigCmd[3].Count);
            int index = 0;
            // The added entry is found by its title like any other entry.
            Assert.Equal("7ERD0021W", OffLineIO.GetCmd(3, "RESPONSE_DELAY_TIME", ref index));
            // false removes the title and its command together, back to 10.
            OffLineIO.UpdateDelayCmd(3, false);
            Assert.DoesNotContain("RESPONSE_DELAY_TIME", OffLineIO.AutoConfigTitle[3]);
            Assert.Equal(10, OffLineIO.AutoConfigCmd[3].Count);
        }

        [Fact]
        public void TablesFollowTheChannelCount()
        {
            // aiCh starts at 0; UpdateConfigCmd sets it from the table, with 22 commands giving 20
            // channels.
            CIO io = Module("87017Z", 0, 4);
            List<string> given = Enumerable.Repeat("245FF21W", 22).ToList();
            Assert.True(OffLineIO.UpdateConfigCmd(io, given));
            Assert.Equal(20, io.module.aiCh);
            Assert.Equal(22, OffLineIO.AutoConfigTitle[4].Count);
            Assert.Equal(given, OffLineIO.AutoConfigCmd[4]);
            // A 12-command table shrinks the titles to 12 as well.
            Assert.True(OffLineIO.UpdateConfigCmd(io, given.Take(12).ToList()));
            Assert.Equal(12, OffLineIO.AutoConfigTitle[4].Count);

            // true restores the 22-entry table and false goes back to 12, while slotID stays
            // 87017Z.
            Assert.True(OffLineIO.ChangeSingle_DifferentConfigCmd(io, true));
            Assert.Equal(22, OffLineIO.AutoConfigCmd[4].Count);
            Assert.True(OffLineIO.ChangeSingle_DifferentConfigCmd(io, false));
            Assert.Equal(12, OffLineIO.AutoConfigCmd[4].Count);
            Assert.Equal("87017Z", OffLineIO.slotID[4]);
        }

        [Fact]
        public void LocalSlotConfigurationIsSavedAsAnAutoConfigFile()
        {
            string saved = Document.autoConfigPath;
            // The scratch folder keeps the saved file out of the real folder; finally puts the
            // path back and empties the static INIComment.
            Document.autoConfigPath = Bench.Scratch();
            try
            {
                // Eight empty slots are installed before saving.
                Hardware.Backplane.Install(new Hardware.Module[8]);
                CIO io = Module("87017", 8, 1);
                OffLineIO.RemoveOfflineIO(1);
                OffLineIO.GetOffLineIO(io);
                // The INIComment lines go into the COMMENTS section of the saved file.
                OffLineIO.INIComment = new List<string> { "Description=line 1" };
                Assert.True(OffLineIO.SaveSlotConfig(io));
                // The file is named S, the slot, an underscore, the id, then .INI.
                string[] lines = File.ReadAllLines(Document.autoConfigPath + "S1_87017.INI");
                Assert.Equal(new[] { "[SYSTEM]", "UNIT=WINPAC", "[COMMENTS]", "Description=line 1", "[Slot1 Configurations]", "ID=87017", "Firmware=0000h",
                    "CONFIGURATION=%0000080A00" }, lines.Take(8));
                // Further down, the [Slot1] section gives TOTAL=A, which is 10 in hex, then C00
                // onwards; C09 is the last line of the file.
                Assert.Equal(new[] { "[Slot1]", "ID=87017", "TOTAL=A", "C00=2500080A0021W" }, lines.Skip(19).Take(4));
                Assert.Equal("C09=247C7R0821W", lines.Last());
                // Slot 1 holds the 87017 table, so saving it as an 87017Z with 20 channels fails.
                Assert.False(OffLineIO.SaveSlotConfig(Module("87017Z", 20, 1)));
            }
            finally
            {
                Document.autoConfigPath = saved;
                OffLineIO.INIComment = new List<string>();
            }
        }

        [Fact]
        public void RemoteConfigurationIsSavedAndLoadedBack()
        {
            string path = Document.remoteConfigPath;
            // Makes sure the remote folder exists before Restore takes its copies of files in it.
            FileUtil.MKDir(path);
            using (new Restore(path + "R0_7017.INI", path + "empty.INI"))
            {
                CIO io = Module("7017", 8, 0);
                io.isRemote = true;
                io.remoteProtocol = 1;
                io.module.Firmware = "B1.2";
                OffLineIO.RemoveOfflineIO(0);
                OffLineIO.GetOffLineIO(io);
                int index = 0;
                // Entries are changed before saving so that a loaded file can be told apart from
                // the defaults.
                OffLineIO.UpdateCmd(io, 0, 0, ref index, "CONFIGURATION", "250108860221W");
                OffLineIO.UpdateCmd(io, 0, 0, ref index, "CH0_TYPE", "247C0R0A21W");
                OffLineIO.INIComment = new List<string> { "Description=bench" };
                Assert.True(OffLineIO.SaveSlotConfig(io));
                OffLineIO.INIComment = new List<string>();
                // LoadRemoteComment returns the UNIT and FIRMWARE lines ahead of the INIComment
                // line.
                Assert.Equal(new[] { "UNIT=REMOTE 7017", "FIRMWARE=B1.2", "Description=bench" }, OffLineIO.LoadRemoteComment(path, "R0_7017.INI"));

                string id = String.Empty;
                // The CIO passed in has no id and slot 3, yet the result carries the file's values
                // and the table lands in slot 0.
                CIO back = OffLineIO.GetOfflineIOFromFile(Module("", 8, 3), path, "R0_7017.INI", ref id);
                Assert.Equal("7017", id);
                // remoteProtocol, netAddress, TT, parity, stop bit, baud and FF all come back from
                // the file.
                Assert.Equal(new[] { 1, 1, 8, 2, 1, 6, 2 }, new[] { back.remoteProtocol, back.netAddress, back.TT, back.useParity, back.useStopBit, back.useBaudrate, back.FF }.Select(v => (int)v));
                Assert.Equal(10, OffLineIO.AutoConfigCmd[0].Count);
                Assert.Equal("250108860221W", OffLineIO.AutoConfigCmd[0][0]);

                // The saved file is the module's default from then on.
                OffLineIO.RemoveOfflineIO(0);
                OffLineIO.GetOffLineIO(io);
                // Entry 2, CH0_TYPE, holds the saved text rather than the default.
                Assert.Equal("247C0R0A21W", OffLineIO.AutoConfigCmd[0][2]);

                File.WriteAllText(path + "empty.INI", "");
                Bench.Events.Clear();
                // An empty file gives null and raises one event.
                Assert.Null(OffLineIO.GetOfflineIOFromFile(io, path, "empty.INI", ref id));
                Assert.Single(Bench.Events);
            }
        }
    }
}
