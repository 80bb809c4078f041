using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// A raw pseudo-terminal pair: the program opens Path as its serial port, and the test plays the
/// supply on the master end.
/// </summary>
sealed class Pty : IDisposable
{
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, byte[] termios, IntPtr winsize);
    [DllImport("libc")] static extern IntPtr ttyname(int fd);
    [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc")] static extern int poll(ref PollFd fds, uint count, int timeout);
    [DllImport("libc")] static extern int close(int fd);

    struct PollFd { public int fd; public short events; public short revents; }

    readonly int master, slave;
    public readonly string Path;

    public Pty()
    {
        var termios = new byte[256];
        cfmakeraw(termios);
        if (openpty(out master, out slave, IntPtr.Zero, termios, IntPtr.Zero) != 0)
            throw new InvalidOperationException("openpty failed");
        Path = Marshal.PtrToStringAnsi(ttyname(slave));
    }

    public void Write(byte[] bytes)
    {
        write(master, bytes, (IntPtr)bytes.Length);
    }

    /// <summary>
    /// Returns what arrives until count bytes have come or a second has passed with none.
    /// </summary>
    public byte[] Read(int count)
    {
        var got = new List<byte>();
        var buffer = new byte[256];
        var fd = new PollFd { fd = master, events = 1 };
        while (got.Count < count && poll(ref fd, 1, 1000) > 0)
        {
            int n = (int)read(master, buffer, (IntPtr)Math.Min(buffer.Length, count - got.Count));
            if (n <= 0) break;
            got.AddRange(buffer.Take(n));
        }
        return got.ToArray();
    }

    public void Dispose()
    {
        close(master);
        close(slave);
    }

    /// <summary>
    /// Frames a packet as the supply does: tag, descriptor, address, data and the 16-bit sum of
    /// all of them, high byte first.
    /// </summary>
    public static byte[] Packet(byte descriptor, byte address, params byte[] data)
    {
        var bytes = new List<byte> { (byte)'s', (byte)'n', (byte)'p', descriptor, address };
        bytes.AddRange(data);
        int sum = bytes.Sum(b => b) & 0xFFFF;
        bytes.Add((byte)(sum >> 8));
        bytes.Add((byte)sum);
        return bytes.ToArray();
    }

    /// <summary>
    /// The ten registers as data bytes: cutoff, then flags, voltage and current limit per output.
    /// </summary>
    public static byte[] Registers(float cutoff, params (int enabled, int low_current, int cutoff_override, float voltage, float current)[] outputs)
    {
        var data = new List<byte>(Single(cutoff));
        foreach (var output in outputs)
        {
            data.AddRange(new byte[] { (byte)output.enabled, (byte)output.low_current, (byte)output.cutoff_override, 0 });
            data.AddRange(Single(output.voltage));
            data.AddRange(Single(output.current));
        }
        return data.ToArray();
    }

    static byte[] Single(float value)
    {
        return BitConverter.GetBytes(value).Reverse().ToArray();
    }
}
