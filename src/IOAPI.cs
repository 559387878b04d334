using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace LANNOTRA
{
    /// <summary>
    /// Serial ports and DCON commands. Port n is "COM" + n.
    /// </summary>
    public static class IOAPI
    {
        /// <summary>The interfaces of the found devices.</summary>
        public static List<ClientInterface> InterfaceContainer = new List<ClientInterface>();
        // The ports opened for command runs; they are not found devices.
        static Dictionary<short, SerialPort> openPorts = new Dictionary<short, SerialPort>();

        /// <summary>
        /// The COM ports that exist, by number.
        /// </summary>
        public static List<string> GetPortList()
        {
            List<string> ports = new List<string>();
            string[] names = SerialPort.GetPortNames();
            for (int n = 1; n < 256; n++)
            {
                string name = "COM" + n.ToString();
                if (Array.IndexOf(names, name) >= 0 || File.Exists(name)) ports.Add(name);
            }
            return ports;
        }

        public static void uart_Create(short port, int baudrate, byte databit, byte parity, byte stopbit)
        {
            ClientInterface itf = new ClientInterface();
            itf.interfaceType = 0;
            itf.portIndex = port;
            itf._IOPort = new SerialPort("COM" + port.ToString(), baudrate, (Parity)parity, databit, (StopBits)stopbit);
            InterfaceContainer.Add(itf);
        }

        /// <summary>
        /// Opens COM[port]; 0 when it opened, else 1.
        /// </summary>
        public static short uart_Open(short port, int baudrate, byte databit, byte parity, byte stopbit)
        {
            uart_Close(port);
            SerialPort sp = new SerialPort("COM" + port.ToString(), baudrate, (Parity)parity, databit, (StopBits)stopbit);
            try
            {
                sp.Open();
            }
            catch (Exception)
            {
                return 1;
            }
            openPorts[port] = sp;
            return 0;
        }

        public static short uart_Close(short port)
        {
            SerialPort sp;
            if (openPorts.TryGetValue(port, out sp))
            {
                sp.Close();
                openPorts.Remove(port);
            }
            return 0;
        }

        /// <summary>
        /// The DCON checksum: the sum of the characters mod 256, two uppercase hex digits.
        /// </summary>
        static string Checksum(string text)
        {
            int sum = 0;
            foreach (char c in text) sum += c;
            return String.Format("{0:X2}", sum & 0xFF);
        }

        /// <summary>
        /// Sends cmd (it holds the address) on COM[io.usePort], with a checksum when io.useChecksum is
        /// set, and waits io.useTimeout ms for the reply, io.retry tries (one after a command with a
        /// negative cmdType, after which the module restarts). result is the reply without checksum and
        /// CR. Returns 0 on a reply, 12 when the port is not open, 15 on no reply, 17 on a wrong
        /// checksum; response gets the same code.
        /// </summary>
        public static short doDCONCmd(CIO io, CmdDebug dbg, ref short iport, string cmd, ref string result, ref short response)
        {
            SerialPort sp;
            iport = io.usePort;
            result = String.Empty;
            if (!openPorts.TryGetValue(io.usePort, out sp)) return response = 12;
            if (io.useChecksum != 0) cmd += Checksum(cmd);
            short code = 15;
            for (int t = 0; t < (dbg.cmdType < 0 ? 1 : io.retry) && code == 15; t++)
            {
                sp.DiscardInBuffer();
                sp.ReadTimeout = io.useTimeout;
                sp.Write(cmd + "\r");
                try
                {
                    result = sp.ReadTo("\r");
                    code = 0;
                }
                catch (TimeoutException)
                {
                }
            }
            if (code == 0 && io.useChecksum != 0)
            {
                if (result.Length < 3 || Checksum(result.Substring(0, result.Length - 2)) != result.Substring(result.Length - 2))
                    code = 17;
                else
                    result = result.Substring(0, result.Length - 2);
            }
            if (Utility.LogProtocol) Document.TLog(dbg.name, cmd + " -> " + result);
            return response = code;
        }
    }

    /// <summary>
    /// The DCON requests the utility makes of a module at io.netAddress.
    /// </summary>
    public static class Protocol
    {
        /// <summary>
        /// $AAM: sets io.module.ID from the reply; returns doDCONCmd's code.
        /// </summary>
        public static short GetModuleName(int slot, ref CIO io)
        {
            string result = String.Empty;
            short iport = 0, response = 0;
            CmdDebug dbg = new CmdDebug("Slot_" + slot.ToString() + "_GetModuleName");
            short ret = IOAPI.doDCONCmd(io, dbg, ref iport, "$" + String.Format("{0:X2}", io.netAddress) + "M", ref result, ref response);
            if (ret == 0) io.module.ID = result.Substring(3);
            return ret;
        }

        /// <summary>
        /// $AAI: pinOn when the INIT pin is to GND (reply !AA0); returns doDCONCmd's code.
        /// </summary>
        public static short GetINIPin(CIO io, ref CmdDebug dbg, ref bool pinOn)
        {
            string result = String.Empty;
            short iport = 0, response = 0;
            short ret = IOAPI.doDCONCmd(io, dbg, ref iport, "$" + String.Format("{0:X2}", io.netAddress) + "I", ref result, ref response);
            pinOn = ret == 0 && result == "!" + String.Format("{0:X2}", io.netAddress) + "0";
            return ret;
        }
    }

    public static class Var
    {
        static int[] bauds = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// The texts of doDCONCmd's and the configuration steps' codes.
        /// </summary>
        public static string[] ErrorCodeStr = {
            "No error", "Open port failed", "Unknown error", "Unknown error", "Unknown error", "Unknown error",
            "Unknown error", "Unknown error", "Unknown error", "Unknown error", "Unknown error", "Unknown error",
            "Port not open", "Command error", "Unknown error", "No response", "Unknown error", "Checksum error" };

        /// <summary>
        /// The DCON baud code of a baud rate: 3 for 1200 up to 10 for 115200, -1 for another rate.
        /// </summary>
        public static short GetBaudIndex(int baudrate)
        {
            int i = Array.IndexOf(bauds, baudrate);
            return (short)(i < 0 ? -1 : i + 3);
        }
    }

    /// <summary>
    /// An interface and the devices found on it.
    /// </summary>
    public class ClientInterface : List<CIO>
    {
        public short interfaceType;
        public short portIndex;
        public short useProtocol;
        public string IP = String.Empty;
        public SerialPort _IOPort = new SerialPort();
        public short useChecksum;
        public short useTimeout;
    }

    /// <summary>
    /// A command's name in the event log, and its type (negative: the module restarts after it).
    /// </summary>
    public class CmdDebug
    {
        public string name;
        public short cmdType;

        public CmdDebug(string name)
        {
            this.name = name;
        }
    }
}
