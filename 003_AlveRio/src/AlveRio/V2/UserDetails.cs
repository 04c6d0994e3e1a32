/*
 * Profile of one user: user and customer ids, name parts, email, status and scope strings.
 */
using System;

namespace AlveRio.V2
{
    public class UserDetails
    {
        public Guid id { get; set; }
        public Guid customerId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// fullName is stored on its own, not built from firstName and lastName.
        /// </summary>
        public string fullName { get; set; }
        public string emailId { get; set; }
        public string status { get; set; }
        public string userScope { get; set; }
    }

}
