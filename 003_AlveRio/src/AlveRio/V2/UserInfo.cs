/*
 * Pairs a user's details with the list of their authorities.
 */
using System.Collections.Generic;

namespace AlveRio.V2
{
    public class UserInfo
    {
        /// <summary>
        /// Both members are created here, so a new UserInfo has an empty user and an empty
        /// authority list rather than nulls.
        /// </summary>
        public UserInfo()
        {
            user = new UserDetails();
            authority = new List<AuthorityDetails>();
        }
        public UserDetails user { get; set; }
        public List<AuthorityDetails> authority { get; set;}
    }
}
