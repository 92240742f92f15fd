// Stand-in plumbing, not project code: a Linux pseudo-terminal pair (libc openpty) in place of a
// serial cable. The program's code opens PortName (the slave side) as its serial port; the device
// stand-in built on this class reads what the program sends and answers on the master side.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs.Serial
{
    public abstract class PtyDevice : IDisposable
    {
        [DllImport("libc.so.6", SetLastError = true)] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc.so.6")] static extern int ptsname_r(int fd, StringBuilder buf, IntPtr buflen);
        [DllImport("libc.so.6")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc.so.6")] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc.so.6")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc.so.6")] static extern int poll(ref PollFd fd, uint nfds, int timeout);
        [DllImport("libc.so.6")] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc.so.6")] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc.so.6")] static extern int close(int fd);

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        readonly int master, slave;
        readonly Thread worker;
        volatile bool disposed;

        /// <summary>The slave path (/dev/pts/N) the program opens as its port.</summary>
        public string PortName { get; }

        /// <summary>Milliseconds the device takes to answer (line and processing time); Send waits as long.</summary>
        public int Latency { get; set; }

        protected PtyDevice()
        {
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
                throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
            var name = new StringBuilder(128);
            ptsname_r(master, name, (IntPtr)name.Capacity);
            PortName = name.ToString();
            // Raw line discipline, so no byte is echoed or translated before the port is opened.
            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            worker = new Thread(() => { try { Run(); } catch (ObjectDisposedException) { } }) { IsBackground = true };
            worker.Start();
        }

        /// <summary>The device's behaviour: reads with ReadByte, answers with Send, until disposed.</summary>
        protected abstract void Run();

        /// <summary>Next byte the program sent; throws ObjectDisposedException once disposed.</summary>
        protected byte ReadByte()
        {
            var one = new byte[1];
            while (!disposed)
            {
                var p = new PollFd { fd = master, events = 1 };
                if (poll(ref p, 1, 50) > 0 && (long)read(master, one, (IntPtr)1) == 1)
                    return one[0];
            }
            throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>Next byte, or null when nothing arrives within timeoutMs.</summary>
        protected byte? ReadByte(int timeoutMs)
        {
            var one = new byte[1];
            var p = new PollFd { fd = master, events = 1 };
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            if (poll(ref p, 1, timeoutMs) > 0 && (long)read(master, one, (IntPtr)1) == 1)
                return one[0];
            return null;
        }

        protected void Send(params byte[] data)
        {
            if (Latency > 0) Thread.Sleep(Latency);
            if (!disposed && data.Length > 0) write(master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            worker.Join(1000);
            close(slave);
            close(master);
        }
    }
}
