/*
 * Tests the USB serial communicator through its IPortableCommunicator surface: argument checks on
 * the device handle and baud rate, then opening and reading against a Linux pseudo-terminal.
 * PseudoTerminalDevice creates the pty pair and exposes its /dev/pts name, which becomes the
 * communicator's DeviceHandle. Each command the communicator writes reaches the device's Answer
 * callback, and the tests use that callback to send a canned reply back. Open builds and opens a
 * communicator, and each test that opens a port closes it before the device is disposed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using AlveRio.Devices;
using ConnectCore.Interfaces;
using NUnit.Framework;
using static NUnit.Framework.Assert;

namespace AlveRio.Communicators.Tests
{
    [TestFixture]
    public class CommunicatorUSBSerPortTests
    {
        [Test]
        public void OpenDeviceHandleTestThrowsExceptionWithEmptyDeviceHandle()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort();

            Throws<ArgumentException>(() => c.DeviceHandle = "");
        }

        [Test]
        public void OpenDeviceHandleTestThrowsExceptionWithNullDeviceHandle()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort();

            Throws<ArgumentException>(() => c.DeviceHandle = null);
            // After the rejected null assignment the communicator still has no handle, so opening
            // is expected to fail with ArgumentException as well.
            Throws<ArgumentException>(() => c.OpenDeviceHandle());
        }

        [Test]
        public void OpenDeviceHandleTestThrowsExceptionWithInvalidDeviceHandle()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort
            {
                DeviceHandle = "XYZ1"
            };

            Throws<ArgumentException>(() => c.OpenDeviceHandle());
        }

        [Test]
        public void BaudRateTestThrowsExceptionWithInvalidBaudRate()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort
            {
                DeviceHandle = "COM100"
            };

            Throws<ArgumentOutOfRangeException>(() => c.BaudRate = 0);
            // Both 0 and 115201 are rejected, so the accepted range excludes zero and ends below
            // 115201.
            Throws<ArgumentOutOfRangeException>(() => c.BaudRate = 115201);
            // A rejected rate must not change the port setup: opening still fails on the COM100
            // handle set above, with the default rate on the port.
            var e = Catch(() => c.OpenDeviceHandle());
            That(e.Data["BaudRate"], Is.EqualTo(115200));
        }

        [Test]
        public void OpenDeviceHandleOpensLinuxPortName()
        {
            using var device = new PseudoTerminalDevice();
            var c = new CommunicatorUSBSerPort { DeviceHandle = device.PortName };

            // OpenDeviceHandle returns a bool, and true is expected once the pty slave path has
            // been opened.
            That(c.OpenDeviceHandle());
            c.CloseDeviceHandle();
        }

        [Test]
        public void ReadUInt16FromDeviceThrowsOnReplyFailingCrc()
        {
            using var device = new PseudoTerminalDevice();
            // Answer ignores the incoming command and always replies with the same fixed frame;
            // the read is expected to reject it with InvalidDataException.
            device.Answer = command => device.Send(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9C });
            var c = Open(device);

            Throws<InvalidDataException>(() => c.ReadUInt16FromDevice(ModbusProtocol.ConstructReadPacket(100, 1)));
            c.CloseDeviceHandle();
        }

        [Test]
        public void ReadFromDeviceFlagsModbusExceptionReply()
        {
            using var device = new PseudoTerminalDevice();
            device.Answer = command => device.Send(new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 });
            var c = Open(device);

            // Catch requires some exception from the read but does not check its type; the test
            // only checks that ModbusExceptionFlag is set afterwards.
            Catch(() => c.ReadFromDevice(ModbusProtocol.ConstructReadPacket(100, 1)));
            That(c.ModbusExceptionFlag);
            c.CloseDeviceHandle();
        }

        private static CommunicatorUSBSerPort Open(PseudoTerminalDevice device)
        {
            var c = new CommunicatorUSBSerPort { DeviceHandle = device.PortName };
            // The bool result of opening is not checked here.
            c.OpenDeviceHandle();
            return c;
        }

        /// <summary>
        /// The device end of a Linux pseudo-terminal: the communicator opens the other end by its
        /// /dev/pts name, and Answer runs for every command it writes.
        /// </summary>
        private sealed class PseudoTerminalDevice : IDisposable
        {
            /// <summary>
            /// File descriptor of the master side; whatever is written to it is what the
            /// communicator receives from the device.
            /// </summary>
            private readonly int _master;

            public string PortName { get; }

            /// <summary>
            /// Runs on the reader thread; while it is null, received commands are dropped.
            /// </summary>
            public Action<byte[]> Answer { get; set; }

            public PseudoTerminalDevice()
            {
                // O_RDWR | O_NOCTTY
                _master = posix_openpt(0x102);
                // grantpt and unlockpt must run before the slave can be opened, and ptsname then
                // gives its path.
                grantpt(_master);
                unlockpt(_master);
                PortName = Marshal.PtrToStringAnsi(ptsname(_master));
                new Thread(() =>
                {
                    var buffer = new byte[256];
                    int count;
                    // The loop ends when read returns zero or a negative count, and as a
                    // background thread it does not keep the test process alive.
                    while ((count = read(_master, buffer, buffer.Length)) > 0)
                    {
                        // Copies only the bytes just read, so the callback gets a new array of
                        // exact length.
                        Answer?.Invoke(buffer.AsSpan(0, count).ToArray());
                    }
                }) { IsBackground = true }.Start();
            }

            public void Send(byte[] bytes)
            {
                write(_master, bytes, bytes.Length);
            }

            public void Dispose()
            {
                close(_master);
            }

            [DllImport("libc")] private static extern int posix_openpt(int flags);
            [DllImport("libc")] private static extern int grantpt(int fd);
            [DllImport("libc")] private static extern int unlockpt(int fd);
            [DllImport("libc")] private static extern IntPtr ptsname(int fd);
            /// <summary>
            /// IntPtr stands in for size_t so that the count is passed at native width.
            /// </summary>
            [DllImport("libc")] private static extern int read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int write(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int close(int fd);
        }
    }
}
