/*
 * Holds the identifier, name and description of one device type, with no behavior.
 */
using System;

namespace AlveRio.V2
{
    public class GetDeviceTypeDto
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
    }
}
