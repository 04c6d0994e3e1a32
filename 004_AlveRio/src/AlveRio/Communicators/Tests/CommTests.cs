using System;
using AlveRio.Core;
using AlveRio.Devices;
using AlveRio.WorkFlow.Tests;
using ConnectCore.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;
using NUnit.Framework;
using static NUnit.Framework.Assert;

namespace AlveRio.Communicators.Tests
{
    [TestFixture]
    public class CommTests
    {
        [Test]
        public void VirtualWriteWithoutRegisterMapFails()
        {
            var c = DemoApp.Build().Resolve<IPortableCommunicator>();
            c.DeviceHandle = "GASMAN";

            Catch(() => c.WriteBytesToDevice(ModbusProtocol.ConstructWritePacket(600, 1, new byte[] { 0x00, 0x01 })));
        }

        [Test]
        public void RenrirenTimerLogsAFailingHandler()
        {
            var memory = new MemoryTarget { Layout = "${message} ${exception}" };
            var previous = LogManager.Configuration;
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Error, LogLevel.Fatal, memory);
            LogManager.Configuration = config;
            try
            {
                var timer = new RenrirenTimer(10);
                timer.RegisterHandler(() => throw new InvalidOperationException("handler broke"));
                timer.Start();

                That(() => memory.Logs, Has.Some.Contains("handler broke").After(2000, 20));
            }
            finally
            {
                LogManager.Configuration = previous;
            }
        }
    }
}
