using System.Collections.Generic;
using System;

namespace AlveRio.V2
{
    /// <summary>
    /// Root of a customer's org tree. businessUnits holds one root unit, not a list, and its
    /// children are under subBusinessUnits.
    /// </summary>
    public class GetOrgStructureDto
    {
        public Guid customerId { get; set; }

        /// <summary>
        /// Business Units of the Customer
        /// </summary>
        public BusinessUnitDto businessUnits { get; set; }
    }

    /// <summary>
    /// Recursive node. subBusinessUnits has no initializer, so code walking the tree must handle
    /// null.
    /// </summary>
    public class BusinessUnitDto
    {
        /// <summary>
        /// Unique identifier of the Business Unit
        /// </summary>
        public Guid id { get; set; }

        /// <summary>
        /// Name of the Business Unit
        /// </summary>
        public string name { get; set; }

        public string buLevelName { get; set; }

        /// <summary>
        /// Other Business Units of the Customer which are logical sub-divisions of Business Unit
        /// </summary>
        public ICollection<BusinessUnitDto> subBusinessUnits { get; set; }
    }
}
