/*
 * Plain data holders for one I/O module: CIO says how to reach it (port, framing, checksum,
 * timeout, tries, address, slot) and holds an IOModule saying what it is, with its services as
 * ServiceCmd entries. IOAPI.doDCONCmd reads usePort, useChecksum, useTimeout and retry; Protocol
 * writes netAddress into commands as two hex digits and sets module.ID from the reply.
 */
using System;
using System.Collections.Generic;

namespace LANNOTRA
{
    /// <summary>
    /// One I/O module as the utility talks to it: where it sits, how to reach it and what it is.
    /// </summary>
    public class CIO
    {
        public IOModule module = new IOModule();
        public short usePort;
        public short useInterface;
        public short useProtocol;
        /// <summary>
        /// A DCON baud code as Var.GetBaudIndex gives it, not a rate: 10 stands for 115200.
        /// </summary>
        public short useBaudrate = 10;
        public byte useDataBit = 8;
        public byte useParity;
        public byte useStopBit = 1;
        public short useChecksum;
        /// <summary>
        /// Milliseconds each try waits for a reply in doDCONCmd, which makes retry tries.
        /// </summary>
        public short useTimeout = 300;
        public short retry = 1;
        public short delayTime;
        public short netAddress;
        public short slotLocate;
        public bool isOffline;
        public bool isRemote;
        public short supportedProtocol;
        public short remoteProtocol;
        public short TT;
        public short FF;
    }

    public class IOModule
    {
        public string ID = String.Empty;
        public string Firmware = String.Empty;
        public string configFirmware = String.Empty;
        public short moduleType;
        public bool remote8K;
        /// <summary>
        /// LoadAutoConfigInfo adds one channel command per aiCh, so 8 gives channels 0 to 7.
        /// </summary>
        public short diCh, doCh, aiCh, aoCh, cfCh, pwmCh;
        public string ioDescr = String.Empty;
        public string moduleDLL = String.Empty;
        public string moduleNameSpace = String.Empty;
        public string moduleClass = String.Empty;
        public short serviceCnt;
        public CmdStruct cmdList = new CmdStruct();
    }

    /// <summary>
    /// A module's services.
    /// </summary>
    public class CmdStruct : List<ServiceCmd>
    {
    }

    public class ServiceCmd
    {
        public short serviceType;
        public string readCmd = String.Empty;
        public short readRegType, readRegOffset, readRegDataSize, readRegCount, readTypeCode;
        public string writeCmd = String.Empty;
        public short writeRegType, writeRegOffset, writeRegDataSize, writeRegCount, writeTypeCode;
        public uint updateInterval;
    }
}
