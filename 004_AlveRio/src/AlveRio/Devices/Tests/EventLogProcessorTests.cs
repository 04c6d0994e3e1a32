using ConnectCore.Interfaces;
using NUnit.Framework;

namespace AlveRio.Devices.Tests
{
    /// <summary>
    /// Feeds raw event records, laid out as each device stores them, through the processor the
    /// device class builds, and checks the text that goes into the event log.
    /// </summary>
    [TestFixture]
    public class EventLogProcessorTests
    {
        private static string Describe(IEventLogProcessor processor, byte[] record)
        {
            return processor.GetTextEventLog(processor.GetBinaryEventLog(record)).EventDescription;
        }

        [Test]
        public void DecodedValuesAreShownUnderTheirLabels()
        {
            // Gas-Pro user name event (id 34): the four data bytes hold the name.
            byte[] gasProUserName = { 0, 0, 0x10, 0, 0, 0, 34, 0, (byte)'A', (byte)'n', (byte)'n', (byte)'a' };
            Assert.That(Describe(new EventLogProcessorGasPro(), gasProUserName), Does.Contain("Anna"));

            // Tetra3 software failure assertion (id 38): line 18 in the high word, reason 3 in the low one.
            byte[] tetra3Assert = { 0x6B, 0x0E, 0x2A, 0x10, 38, 0, 0x00, 0x12, 0x00, 0x03 };
            Assert.That(Describe(new EventLogProcessorTetra3(), tetra3Assert), Does.EndWith("Reason code: 3 Line 18"));
        }
    }
}
