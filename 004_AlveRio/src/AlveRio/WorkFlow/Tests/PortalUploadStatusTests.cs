/*
 * Checks how OverallPortalUploadStatus combines the upload statuses. With the four other parts
 * Completed, a data-log Error gives Failed, NoDataToUpdate counts as Completed and Unknown leaves
 * the whole InProgress.
 */
using AlveRio.Devices;
using ConnectCore;
using EvneLia.Helpers;
using NUnit.Framework;
using Prism.Events;

namespace AlveRio.WorkFlow.Tests
{
    [TestFixture]
    public class PortalUploadStatusTests
    {
        [TestCase(PortalOperationStatus.Completed, PortalOperationStatus.Error, PortalOperationStatus.Failed)]
        [TestCase(PortalOperationStatus.Completed, PortalOperationStatus.NoDataToUpdate, PortalOperationStatus.Completed)]
        [TestCase(PortalOperationStatus.Completed, PortalOperationStatus.Unknown, PortalOperationStatus.InProgress)]
        public void TheOverallUploadStatusFollowsItsParts(PortalOperationStatus others, PortalOperationStatus dataLog, PortalOperationStatus overall)
        {
            // The device gets a plain EventAggregator, null and new AppSettings instead of a
            // container, since only its status properties are used.
            var device = new PortableTetra3(new EventAggregator(), null, new AppSettings())
            {
                LastCalibratedUploadStatus = others,
                CalibrationDueUploadStatus = others,
                EventLogsUploadStatus = others,
                DeviceConfigUploadStatus = others,
                DataLogUploadStatus = dataLog
            };

            Assert.That(device.OverallPortalUploadStatus, Is.EqualTo(overall));
        }
    }
}
