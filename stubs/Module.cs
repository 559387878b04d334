// Stand-in for a DCON I/O module, a device these machines lack. It keeps its own state and answers
// the DCON commands from it: $AAM name, $AAF firmware, $AA2 TTCCFF, %AANNTTCCFF, $AAI INIT pin,
// $AAPN protocol, $AA5VV channel enable, $AA7CiRrr / $AA8Ci channel type, ~AARD[vv] response delay.
// An unknown command gets ?AA; another address, a bad frame or a bad checksum gets no reply.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Hardware
{
    public class Module
    {
        public string Name, Firmware = "A1.00";
        public int Address, TT = 0x08, CC = 0x0A, FF, Channels, Protocol, ResponseDelay;
        public string ChannelMask = "FF";
        /// <summary>INIT pin to GND: the module answers at address 00 without checksum.</summary>
        public bool InitPinToGnd, SupportsModbus;
        public readonly Dictionary<int, int> ChannelTypes = new Dictionary<int, int>();

        public Module(string name, int channels)
        {
            Name = name;
            Channels = channels;
        }

        bool UseChecksum { get { return (FF & 0x40) != 0 && !InitPinToGnd; } }

        static string Checksum(string text)
        {
            int sum = 0;
            foreach (char c in text) sum += c;
            return (sum & 0xFF).ToString("X2");
        }

        static bool Hex(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>The reply to one command (without CR), or null for none.</summary>
        public string Answer(string line)
        {
            if (UseChecksum)
            {
                if (line.Length < 5 || Checksum(line.Substring(0, line.Length - 2)) != line.Substring(line.Length - 2))
                    return null;
                line = line.Substring(0, line.Length - 2);
            }
            int address;
            if (line.Length < 3 || "$#%@~".IndexOf(line[0]) < 0 || !Hex(line.Substring(1, 2), out address))
                return null;
            if (address != (InitPinToGnd ? 0 : Address))
                return null;
            string reply = Execute(line[0], line.Substring(3), line.Substring(1, 2));
            return UseChecksum ? reply + Checksum(reply) : reply;
        }

        string Execute(char lead, string body, string aa)
        {
            int value, tt, cc, ff;
            string ok = "!" + aa, invalid = "?" + aa;
            if (lead == '%')
            {
                if (body.Length != 8 || !Hex(body.Substring(0, 2), out value) || !Hex(body.Substring(2, 2), out tt)
                    || !Hex(body.Substring(4, 2), out cc) || !Hex(body.Substring(6, 2), out ff))
                    return invalid;
                Address = value;
                TT = tt;
                CC = cc;
                FF = ff;
                return "!" + body.Substring(0, 2);
            }
            if (lead == '~' && body.StartsWith("RD"))
            {
                if (body.Length == 2) return ok + ResponseDelay.ToString("X2");
                if (body.Length != 4 || !Hex(body.Substring(2), out value)) return invalid;
                ResponseDelay = value;
                return ok;
            }
            if (lead != '$') return invalid;
            if (body == "M") return ok + Name;
            if (body == "F") return ok + Firmware;
            if (body == "2") return ok + TT.ToString("X2") + CC.ToString("X2") + FF.ToString("X2");
            if (body == "I") return ok + (InitPinToGnd ? "0" : "1");
            if (body == "P0" || (body == "P1" && SupportsModbus))
            {
                Protocol = body[1] - '0';
                return ok;
            }
            if (body.Length > 2 && body[0] == '5' && Hex(body.Substring(1), out value))
            {
                ChannelMask = body.Substring(1);
                return ok;
            }
            int r = body.IndexOf('R');
            if (body.StartsWith("7C") && r > 2 && Hex(body.Substring(2, r - 2), out value) && value < Channels
                && Hex(body.Substring(r + 1), out tt))
            {
                ChannelTypes[value] = tt;
                return ok;
            }
            if (body.StartsWith("8C") && Hex(body.Substring(2), out value) && value < Channels)
            {
                ChannelTypes.TryGetValue(value, out tt);
                return ok + "C" + body.Substring(2) + "R" + tt.ToString("X2");
            }
            return invalid;
        }
    }
}
