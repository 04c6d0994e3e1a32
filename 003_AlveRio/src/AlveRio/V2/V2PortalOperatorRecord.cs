using System;

namespace AlveRio.V2
{
    /// <summary>
    /// An operator as the V2 portal lists it.
    /// </summary>
    public class V2PortalOperatorRecord
    {
        public Guid id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string fullName { get; set; }
        public string uniqueId { get; set; }
        public string email { get; set; }
    }
}
