// Stand-in for the serial line that these machines lack: a pseudo-terminal whose slave side is linked
// as COM<n> in the working folder, so that the library opens it by its own port name, and whose
// master side hands every CR-terminated command to the stand-in module(s) and writes back the reply.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Hardware
{
    public class SerialLine : IDisposable
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int symlink(string target, string link);

        readonly int master, slave;
        readonly string link;
        readonly Func<string, string> answer;

        /// <summary>Links portName (e.g. "COM1") to a new pseudo-terminal; answer gets each command
        /// without its CR and returns the reply without CR, or null for no reply.</summary>
        public SerialLine(string portName, Func<string, string> answer)
        {
            this.answer = answer;
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal for " + portName);
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // Holding the slave open keeps the line up between the library's opens and closes.
            slave = open(slavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            link = Path.Combine(Environment.CurrentDirectory, portName);
            File.Delete(link);
            symlink(slavePath, link);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int n = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (n <= 0) return;
                for (int i = 0; i < n; i++)
                {
                    if (buffer[i] != '\r')
                    {
                        line.Append((char)buffer[i]);
                        continue;
                    }
                    string reply = answer(line.ToString());
                    line.Clear();
                    if (reply == null) continue;
                    byte[] data = Encoding.ASCII.GetBytes(reply + "\r");
                    write(master, data, (IntPtr)data.Length);
                }
            }
        }

        public void Dispose()
        {
            File.Delete(link);
            close(slave);
            close(master);
        }
    }
}
