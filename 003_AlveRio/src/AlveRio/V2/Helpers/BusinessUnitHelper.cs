/*
 * Flattens an org structure's single root business unit and all of its descendants into one list,
 * depth first, with each unit placed before its children. A null structure or a null root gives an
 * empty list. The work is synchronous, and the result is returned as an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlveRio.V2.Helpers
{
    /// <summary>
    /// Turns the portal's business-unit tree into a flat list, parents before their children.
    /// </summary>
    public class BusinessUnitHelper
    {
        public Task<List<BusinessUnitDto>> GetListOfBusinessUnits(GetOrgStructureDto orgStructure)
        {
            var businessUnits = new List<BusinessUnitDto>();
            if (orgStructure?.businessUnits != null)
            {
                AddWithChildren(orgStructure.businessUnits, businessUnits);
            }
            return Task.FromResult(businessUnits);
        }

        private static void AddWithChildren(BusinessUnitDto businessUnit, List<BusinessUnitDto> businessUnits)
        {
            businessUnits.Add(businessUnit);
            // A null child list counts as no children, so a leaf ends the recursion.
            foreach (BusinessUnitDto child in businessUnit.subBusinessUnits ?? new List<BusinessUnitDto>())
            {
                AddWithChildren(child, businessUnits);
            }
        }
    }
}
