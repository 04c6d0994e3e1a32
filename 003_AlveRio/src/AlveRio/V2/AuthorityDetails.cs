/*
 * Describes one role a user holds in a business unit, with its scope and permission names.
 */
using System;
using System.Collections.Generic;

namespace AlveRio.V2

{
    public class AuthorityDetails
    {

        public AuthorityDetails()
        {
            // Permissions start as an empty list so callers can add entries without a null check,
            // though the setter can still replace it.
            permissions = new List<String>();
        }
        public Guid businessUnitId { get; set; }
        public String businessUnitName { get; set; }
        public String roleName { get; set; }
        public String scope { get; set; }
        public List<String> permissions { get; set; }
    }
}
