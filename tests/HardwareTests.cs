/*
 * Checks start-up, search options, the saved device list and DCON command traffic. Init runs first
 * with config.ini and the registry key missing, then with both present, then with the key's values
 * gone. Search options and found devices are saved and loaded back through config.ini and io.ini.
 * DCON commands go through IOAPI to a Module that answers on a SerialLine for COM3. Restore,
 * Backplane.Install and resets of static fields such as InterfaceContainer and LogProtocol stop
 * one test's state from leaking into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Hardware;
using LANNOTRA;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class HardwareTests
    {
        /// <summary>
        /// Per-user registry key where Init keeps the auto-config and remote folder paths.
        /// </summary>
        const string keyPath = @"SOFTWARE\Apps\Dcon_Utility";


        [Fact]
        public void FirstStartCreatesConfigAndRegistryKeySecondStartReadsThem()
        {
            using (new Restore(Bench.ConfigIni))
            {
                Backplane.Install(new Module[8]);
                // Removing both the file and the key makes Init take the first-start path.
                File.Delete(Bench.ConfigIni);
                // The false argument keeps DeleteSubKeyTree from throwing when the key is already
                // absent.
                Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
                Document.Init();
                // The first start writes defaults; a COM timeout of 300 is one of them.
                Assert.Equal("300", Bench.Read(Bench.ConfigIni, "COM", "timeout"));
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath);
                Assert.Equal(Bench.App + @"\auto_config\", key.GetValue("Path"));
                Assert.Equal(Document.remoteConfigPath, key.GetValue("Remote"));

                // Changing the file shows that the second Init reads it instead of rewriting the
                // defaults: useTimeout becomes 123.
                new INI(Bench.ConfigIni, true).WriteINI("COM", "timeout", "123");
                Document.Init();
                Assert.Equal(123, Utility.sOption.useTimeout);
                Assert.Equal(Bench.App + @"\auto_config\", Document.autoConfigPath);
                Assert.True(Directory.Exists(Document.remoteConfigPath));

                // A key whose values are gone gets them back, and this start uses them too.
                string remote = Document.remoteConfigPath;
                // CreateSubKey opens the existing key for writing; the using block closes it
                // before Init runs again.
                using (RegistryKey open = Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    open.DeleteValue("Path");
                    open.DeleteValue("Remote");
                }
                Document.Init();
                Assert.Equal(Bench.App + @"\auto_config\", Document.autoConfigPath);
                Assert.Equal(remote, Document.remoteConfigPath);
                // Init also writes the missing Path value back into the registry.
                Assert.Equal(Bench.App + @"\auto_config\", Registry.CurrentUser.OpenSubKey(keyPath).GetValue("Path"));
            }
        }

        [Fact]
        public void SearchOptionsRoundTripThroughConfigIni()
        {
            using (new Restore(Bench.ConfigIni))
            {
                Backplane.Install(new Module[8]);
                // Set, save, replace with a fresh object, load: the values checked afterwards can
                // only have come from config.ini.
                Utility.sOption = new SearchComportOption { startAddress = 5, endAddress = 9, useTimeout = 77, useRTU = true };
                // Cleared first so the saved baud list holds only 8.
                Utility.sOption.baudrate.Clear();
                Utility.sOption.baudrate.Add(8);
                Assert.True(Document.SaveSearchOption());
                Utility.sOption = new SearchComportOption();
                Assert.True(Document.LoadSearchOption());
                Assert.Equal(new object[] { 8 }, Utility.sOption.baudrate.ToArray());
                // The cast to int lets fields of different numeric types be compared in one array.
                Assert.Equal(new[] { 1, 5, 9, 77 }, new[] { Utility.sOption.portNumber, Utility.sOption.startAddress, Utility.sOption.endAddress, Utility.sOption.useTimeout }.Select(v => (int)v));
                Assert.True(Utility.sOption.useRTU && Utility.sOption.useDCON);
            }
        }

        [Fact]
        public void SearchOptionsFallBackWhenPortRangeBaudsAndProtocolsAreUnusable()
        {
            using (new Restore(Bench.ConfigIni))
            using (new SerialLine("COM3", line => null))
            {
                Backplane.Install(new Module[8]);
                // Port 9, a start above the end, every cc key at 0, and no protocol: each is
                // replaced by a fallback value.
                File.WriteAllText(Bench.ConfigIni, "[SYSTEM]\nlog=True\n[COM]\nport=9\nstart=20\nend=10\n"
                    + "cc3=0\ncc4=0\ncc5=0\ncc6=0\ncc7=0\ncc8=0\ncc9=0\nccA=0\ndcon=False\nrtu=False\nascii=False\n");
                Assert.True(Document.LoadSearchOption());
                Assert.Equal(new[] { 1, 0, 255 }, new[] { Utility.sOption.portNumber, Utility.sOption.startAddress, Utility.sOption.endAddress }.Select(v => (int)v));
                // With every cc key off, the baud list falls back to 10 and 6.
                Assert.Equal(new object[] { 10, 6 }, Utility.sOption.baudrate.ToArray());
                // log=True under SYSTEM turns LogProtocol on; it is reset below so later tests do
                // not log.
                Assert.True(Utility.sOption.useDCON && Utility.LogProtocol);
                Assert.Equal(new[] { "COM1", "COM3" }, IOAPI.GetPortList());
                Utility.LogProtocol = false;
            }
        }

        [Fact]
        public void FoundDevicesRoundTripThroughIoIni()
        {
            using (new Restore(Bench.App + @"\system\io.ini"))
            {
                // InterfaceContainer is static, so it is cleared before and after the round trip.
                IOAPI.InterfaceContainer.Clear();
                IOAPI.InterfaceContainer.Add(new ClientInterface { interfaceType = 1, IP = "127.0.0.1" });
                // The second interface is a UART on COM3 at 9600 with 8 data bits; 1 and 2 read
                // back as Parity.Odd and StopBits.Two.
                IOAPI.uart_Create(3, 9600, 8, 1, 2);
                ClientInterface itf = IOAPI.InterfaceContainer[1];
                itf.useProtocol = 1;
                itf.useChecksum = 1;
                itf.useTimeout = 250;
                CIO io = new CIO { netAddress = 5, useTimeout = 400 };
                io.module.ID = "7017";
                io.module.aiCh = 8;
                io.module.serviceCnt = 1;
                io.module.cmdList.Add(new ServiceCmd { readCmd = "#05", readTypeCode = 26, updateInterval = 1000 });
                itf.Add(io);
                Assert.True(Document.SaveSearchIOInfo());
                // Clearing before the load shows that the interfaces come from io.ini.
                IOAPI.InterfaceContainer.Clear();

                Assert.True(Document.LoadSearchIOInfo());
                Assert.Equal("127.0.0.1", IOAPI.InterfaceContainer[0].IP);
                itf = IOAPI.InterfaceContainer[1];
                Assert.Equal("COM3 9600 Odd Two", itf._IOPort.PortName + " " + itf._IOPort.BaudRate + " " + itf._IOPort.Parity + " " + itf._IOPort.StopBits);
                Assert.Equal(new[] { 1, 1, 250 }, new[] { itf.useProtocol, itf.useChecksum, itf.useTimeout }.Select(v => (int)v));
                CIO back = itf.Single();
                Assert.Equal("7017", back.module.ID);
                // The device section is named with a two-digit interface index and a three-digit
                // device index, and the stored name puts I- before the ID.
                Assert.Equal("I-7017", Bench.Read(Bench.App + @"\system\io.ini", "Interface_01_Device_000", "DeviceName"));
                // useBaudrate and useParity come back as 6 and 1 even though io never set them.
                Assert.Equal(new[] { 5, 8, 400, 6, 1 }, new[] { back.netAddress, back.module.aiCh, back.useTimeout, back.useBaudrate, back.useParity }.Select(v => (int)v));
                Assert.Equal("#05", back.module.cmdList.Single().readCmd);
                Assert.Equal(26, back.module.cmdList.Single().readTypeCode);
                IOAPI.InterfaceContainer.Clear();
            }
        }

        [Fact]
        public void DconCommandsReachTheModuleWithChecksumAndAreLogged()
        {
            // The module answers DCON strings through module.Answer at address 2, with FF set to
            // 0x40.
            Module module = new Module("7017", 8) { Address = 2, FF = 0x40 };
            CIO io = new CIO { usePort = 3, useChecksum = 1, useTimeout = 200 };
            string result = String.Empty;
            short iport = 0, response = 0;
            using (new SerialLine("COM3", module.Answer))
            {
                // The port is not opened yet, so the command returns 12.
                Assert.Equal(12, IOAPI.doDCONCmd(io, new CmdDebug("x"), ref iport, "$02M", ref result, ref response));
                Assert.Equal(0, IOAPI.uart_Open(3, 115200, 8, 0, 1));
                Utility.LogProtocol = true;
                // Logging is on for this one command only, so the DCONTEST log checked at the end
                // holds it.
                Assert.Equal(0, IOAPI.doDCONCmd(io, new CmdDebug("DCONTEST"), ref iport, "%0203080640", ref result, ref response));
                Utility.LogProtocol = false;
                // From here on the module answers at 03: $032 succeeds and $022 gets 15.
                Assert.Equal("!03", result);
                Assert.Equal(0, IOAPI.doDCONCmd(io, new CmdDebug("x"), ref iport, "$032", ref result, ref response));
                Assert.Equal("!03080640", result);
                Assert.Equal(15, IOAPI.doDCONCmd(io, new CmdDebug("x"), ref iport, "$022", ref result, ref response));
                io.useChecksum = 0;
                // With the checksum off, the same $032 that worked now returns 15.
                Assert.Equal(15, IOAPI.doDCONCmd(io, new CmdDebug("x"), ref iport, "$032", ref result, ref response));
                // Closed inside the using block; once the SerialLine is gone, uart_Open on COM3
                // returns 1.
                IOAPI.uart_Close(3);
            }
            Assert.Equal(1, IOAPI.uart_Open(3, 115200, 8, 0, 1));
            string[] logs = Directory.GetFiles(Bench.App + "/log_report", "DCONTEST_Log_*.txt");
            // Single requires exactly one log file; it is deleted so the next run starts clean.
            Assert.Contains("%0203080640", File.ReadAllText(logs.Single()));
            File.Delete(logs.Single());
        }
    }
}
