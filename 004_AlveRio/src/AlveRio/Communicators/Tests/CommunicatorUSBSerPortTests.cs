using System;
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
            IPortableCommunicator c = new CommunicatorUSBSerPort
            {
            };

            Throws<ArgumentException>(() => c.DeviceHandle = "");
        }

        [Test]
        public void OpenDeviceHandleTestThrowsExceptionWithNullDeviceHandle()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort
            {
            };

            Throws<ArgumentException>(() => c.DeviceHandle = null);
            // After a null handle is refused, no usable handle is stored, so opening must fail
            // too.
            Throws<ArgumentException>(() => c.OpenDeviceHandle());
        }

        [Test]
        public void OpenDeviceHandleTestThrowsExceptionWithInvalidDeviceHandle()
        {
            IPortableCommunicator c = new CommunicatorUSBSerPort
            {
                DeviceHandle = "XYZ1"
            };

            // The handle is accepted when set; it is only checked as a port name when the port is
            // opened.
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
            // Rates run from 1 to 115200; 0 and 115201 sit just past each end, so both bounds are
            // checked.
            Throws<ArgumentOutOfRangeException>(() => c.BaudRate = 115201);
            // A rejected rate must not change the port setup, so opening still fails on the COM100
            // handle set above.
            Throws<ArgumentOutOfRangeException>(() => c.OpenDeviceHandle());
        }
    }
}
