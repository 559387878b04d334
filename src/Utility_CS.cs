/*
 * Declares a plugin contract with one execute method, and a value type holding two short arrays
 * and six boolean flags.
 */
namespace LANNOTRA
{
    public interface IPlugin
    {
        void Execute(CIO io, bool ifOffline);
    }

    public struct SearchTrace
    {
        /// <summary>
        /// Arrays are references, so copies of this struct share the same array instances.
        /// </summary>
        public short[] baud;
        public short[] protocol;
        public bool checksmDisable;
        public bool checkEnable;
        public bool NoParityOneStop;
        public bool EvenParityOneStop;
        public bool OddParityOneStop;
        public bool NoParityTwoStop;
    }
}
