/*
 * Runs whole configurations against the slots set up by Backplane.Install and against a remote
 * module on COM3, and checks the status of each slot and each command. LoadAutoConfigCmd reads an
 * auto-config file and reports each slot's result through EventCenter.AutoConfigured.
 * OffLineIO.Config sends one slot section from a file. RemoteConfig sends a CIO's table to a
 * remote module after its init-pin check. Section builds the INI text these runs read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hardware;
using LANNOTRA;
using Xunit;

namespace Tests
{
    /// <summary>Configuration runs against the stand-in's slots and a remote module.</summary>
    public class SlotRunTests
    {
        /// <summary>
        /// Ten entries, used as the full slot-0 section in the runs below.
        /// </summary>
        static readonly string[] table87017 = {
            "2500080A0021W", "245FF21W", "247C0R0821W", "247C1R0821W", "247C2R0821W",
            "247C3R0821W", "247C4R0821W", "247C5R0821W", "247C6R0821W", "247C7R0821W" };

        static string Section(int slot, string id, params string[] cmds)
        {
            // TOTAL is the count as two hex digits, and keys run C00, C01 and so on; ten commands
            // give TOTAL=0A and keys C00 to C09.
            return "[Slot" + slot + "]\nID=" + id + "\nTOTAL=" + cmds.Length.ToString("X2") + "\n"
                + String.Concat(cmds.Select((c, i) => "C" + i.ToString("X2") + "=" + c + "\n"));
        }

        [Fact]
        public void AutoConfigRunReportsEverySlot()
        {
            string saved = Document.autoConfigPath;
            Document.autoConfigPath = Bench.Scratch();
            // Slots 0 and 1 hold 87017s, 2 an 87017Z, 3 and 4 are empty, and 5 holds an 87017; the
            // file has sections for slots 0 to 3 only.
            Module good = new Module("87017", 8), partly = new Module("87017", 8);
            Backplane.Install(good, partly, new Module("87017Z", 20), null, null, new Module("87017", 8));
            File.WriteAllText(Document.autoConfigPath + "run.ini", Section(0, "87017", table87017)
                + Section(1, "87017", "247C9R0821W", "2501080A0021W", "245FF21W") + Section(2, "87017") + Section(3, "87017"));
            Dictionary<int, AutoConfigStruct> results = new Dictionary<int, AutoConfigStruct>();
            // Keeps the last result per slot; it is unsubscribed in finally so later runs do not
            // write here.
            Action<int, AutoConfigStruct> report = (slot, result) => results[slot] = result;
            EventCenter.AutoConfigured += report;
            try
            {
                Assert.True(Document.LoadAutoConfigCmd("run.ini"));
                // In slot order: SLOTOK, SLOTCMDFAIL, SLOTWRONGID for the 87017Z, SLOTLOSTIO for a
                // section without a module, SLOTOK where there is neither, and SLOTEMPTY for a
                // module without a section.
                Assert.Equal(new short[] { AutoConfig.SLOTOK, AutoConfig.SLOTCMDFAIL, AutoConfig.SLOTWRONGID, AutoConfig.SLOTLOSTIO,
                    AutoConfig.SLOTOK, AutoConfig.SLOTEMPTY }, results.OrderBy(r => r.Key).Select(r => r.Value.SlotStatus));
                Assert.All(results[0].CmdExecuteStatus, s => Assert.Equal(AutoConfig.CMDOK, s));
                // The good module took the whole table, the type for channel 7 included.
                Assert.Equal(8, good.ChannelTypes[7]);
                // Slot 1's three commands: the first fails, the second succeeds, the third gets no
                // response.
                Assert.Equal(new[] { AutoConfig.CMDFAILED, AutoConfig.CMDOK, AutoConfig.CMDNORESPONSE }, results[1].CmdExecuteStatus);
                // ScanedID reports the id actually found in slot 2.
                Assert.Equal("87017Z", results[2].ScanedID);

                // The result raised for slot 1 is the same object that is stored in configArr.
                Assert.Same(results[1], Document.configArr[1]);
                Document.SaveSlotAutoConfigCmd("back.ini");
                string id = String.Empty;
                // Saving the stored results gives back slot 0's ten commands.
                Assert.Equal(10, Document.GetSlotAutoConfigCmd("back.ini", 0, ref id, new string[10]));

                // With no modules installed at all, the run returns false.
                Backplane.Install();
                Assert.False(Document.LoadAutoConfigCmd("run.ini"));
            }
            finally
            {
                EventCenter.AutoConfigured -= report;
                Document.autoConfigPath = saved;
            }
        }

        [Fact]
        public void OfflineConfigSendsASavedSlotFile()
        {
            string saved = Document.autoConfigPath;
            Document.autoConfigPath = Bench.Scratch();
            try
            {
                CIO io = new CIO();
                io.module.ID = "87017";
                io.module.aiCh = 8;
                OffLineIO.RemoveOfflineIO(0);
                Assert.True(OffLineIO.GetOffLineIO(io));
                Assert.True(OffLineIO.SaveSlotConfig(io));

                Module module = new Module("87017", 8);
                Backplane.Install(module);
                short cnt = 0;
                short[] status = null;
                // Reads S0_87017.INI, the file SaveSlotConfig wrote for slot 0, and fills cnt with
                // the commands sent and status with one code per command.
                Assert.Equal(OffLineIO.SLOTOK, OffLineIO.Config(1, "87017", Document.autoConfigPath, "S0_87017.INI", 0, ref cnt, ref status));
                Assert.Equal(10, cnt);
                Assert.All(status, s => Assert.Equal(OffLineIO.CMDOK, s));
                // The run sets eight channel types on the module.
                Assert.Equal(8, module.ChannelTypes.Count);
            }
            finally
            {
                Document.autoConfigPath = saved;
            }
        }

        [Fact]
        public void OfflineConfigStatuses()
        {
            string dir = Bench.Scratch();
            File.WriteAllText(dir + "S0.INI", "[SYSTEM]\n" + Section(0, "87017", table87017));
            File.WriteAllText(dir + "S7080.INI", Section(0, "7080", "2500510A0021W", "245FF21W", "245FF21W", "245FF21W", "245FF21W", "245FF21W"));
            short cnt = 0;
            short[] status = null;
            Backplane.Install(new Module("87017", 4));
            // A 4-channel module takes the first six commands; the last four, for channels 4 to 7,
            // get status 2.
            Assert.Equal(OffLineIO.SLOTCMDFAIL, OffLineIO.Config(1, "87017", dir, "S0.INI", 0, ref cnt, ref status));
            Assert.Equal(new short[] { 0, 0, 0, 0, 0, 0, 2, 2, 2, 2 }, status);
            // The expected id 87017Z does not match the installed 87017.
            Assert.Equal(OffLineIO.SLOTWRONGID, OffLineIO.Config(1, "87017Z", dir, "S0.INI", 0, ref cnt, ref status));
            // The same call with 1 instead of 0 as the last argument gives SLOTADDRESSERR.
            Assert.Equal(OffLineIO.SLOTADDRESSERR, OffLineIO.Config(1, "87017", dir, "S0.INI", 1, ref cnt, ref status));
            // A single empty slot gives SLOTLOSTIO.
            Backplane.Install(new Module[1]);
            Assert.Equal(OffLineIO.SLOTLOSTIO, OffLineIO.Config(1, "87017", dir, "S0.INI", 0, ref cnt, ref status));

            // A read command with no stored value after it fails the run.
            File.WriteAllText(dir + "SR.INI", Section(0, "87017", "245FF21W", "248C021R"));
            Backplane.Install(new Module("87017", 8));
            Assert.Equal(OffLineIO.SLOTCMDFAIL, OffLineIO.Config(1, "87017", dir, "SR.INI", 0, ref cnt, ref status));

            // A 7080 whose first command has 51 at offset 4 sends four commands only.
            Backplane.Install(new Module("7080", 0));
            Assert.Equal(OffLineIO.SLOTOK, OffLineIO.Config(1, "7080", dir, "S7080.INI", 0, ref cnt, ref status));
            Assert.Equal(4, cnt);
        }

        [Fact]
        public void RemoteConfigChecksTheInitPinSetsTheProtocolAndSendsTheTable()
        {
            // A remote 7017 at address 5, with the init pin grounded and Modbus supported; its
            // fields afterwards show what the run changed.
            Module remote = new Module("7017", 8) { Address = 5, InitPinToGnd = true, SupportsModbus = true };
            using (new SerialLine("COM3", remote.Answer))
            {
                CIO io = new CIO { usePort = 3, isRemote = true, supportedProtocol = 1, remoteProtocol = 1 };
                io.module.ID = "7017";
                io.module.aiCh = 8;
                OffLineIO.RemoveOfflineIO(0);
                // GetOffLineIO fills slot 0 with the 7017 table that RemoteConfig then sends.
                Assert.True(OffLineIO.GetOffLineIO(io));
                short cnt = 0;
                short[] status = null;
                Assert.Equal(OffLineIO.SLOTOK, OffLineIO.RemoteConfig(io, 1, ref cnt, ref status));
                Assert.Equal(10, cnt);
                Assert.All(status, s => Assert.Equal(OffLineIO.CMDOK, s));
                // After the run the module has Protocol 1, its address has gone from 5 to 1, CC is
                // 6, FF is 2, and it has eight channel types.
                Assert.Equal(new[] { 1, 1, 6, 2, 8 }, new[] { remote.Protocol, remote.Address, remote.CC, remote.FF, remote.ChannelTypes.Count });

                int index = 0;
                // Turning the last entry into 248C721R makes the run fail.
                OffLineIO.UpdateCmd(io, 0, 0, ref index, "CH7_TYPE", "248C721R");
                Assert.Equal(OffLineIO.SLOTCMDFAIL, OffLineIO.RemoteConfig(io, 1, ref cnt, ref status));

                io.module.ID = "7018";
                // An expected id of 7018 does not match the 7017 on the line.
                Assert.Equal(OffLineIO.SLOTWRONGID, OffLineIO.RemoteConfig(io, 1, ref cnt, ref status));
                // Without the grounded init pin the run stops with SLOTINITFAIL.
                remote.InitPinToGnd = false;
                io.module.ID = "7017";
                Assert.Equal(OffLineIO.SLOTINITFAIL, OffLineIO.RemoteConfig(io, 1, ref cnt, ref status));
            }
        }
    }
}
