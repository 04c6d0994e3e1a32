/*
 * A plain holder for an operator's identifiers, name, email, business unit and status; the Guid
 * and int ids are nullable and may be absent.
 */
using System;
using System.Net.Http;

namespace AlveRio.Core {
    public class GenericOperatorRecord
    {
         public Guid? OperatorGuid { get; set; }
         public int? OperatorId { get; set; }
         public string OperatorUniqueId { get; set; }
         public string OperatorName { get; set; }
         public string OperatorEmail { get; set; }
         public string BusinessUnit { get; set; }
         public string Status { get; set; }
    }
}
