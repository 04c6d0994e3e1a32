/*
 * Pairs a healthy portable device with the operator record scanned for it, as a plain holder with
 * two settable properties.
 */
using ConnectCore;
using ConnectCore.Interfaces;
using EvneLia.Helpers;
using NLog;
using Prism.Commands;
using Prism.Events;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;

namespace AlveRio.Core
{
    public class PoolFleetModeAssignmentModel
    {
        public IPortableDevice HealthyDevice { get; set; }
        public GenericOperatorRecord ScannedOperatorDetails { get; set; }
    }
}
