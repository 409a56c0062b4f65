/*
 * SQLite table of companion records tied to a user. Each row holds identifying codes, contact and
 * address details, tax and bank fields, a receivable amount, a location and nullable flags about
 * what to show or allow editing. UserId, Code and Name are indexed for lookups, and the remaining
 * fields are plain nullable columns.
 */
using System;
using SQLite;

namespace CRM.Repositories
{
    [Table("Companions")]
    public class Companion : BaseEntity
    {
        /// <summary>
        /// Indexed columns make queries that filter on them faster. They do not enforce uniqueness.
        /// </summary>
        [Indexed]
        public string UserId { get; set; }

        public string CompanionId { get; set; }
        [Indexed]
        public string Code { get; set; }
        public string CompanionCode { get; set; }
        [Indexed]
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string Keyperson { get; set; }
        public string Cell { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string GSTIN { get; set; }
        public string PAN { get; set; }
        public string AccountNumber { get; set; }
        public string Bank { get; set; }
        public string IFSCCode { get; set; }
        public string VPA { get; set; }
        public string SalesmanCode { get; set; }

        /// <summary>
        /// Because it is nullable, null means no amount is stored, which is distinct from a real
        /// zero balance.
        /// </summary>
        public double? Receivable { get; set; }

        public DateTime? LastUpdated { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }

        /// <summary>
        /// These flags are bool?, so each can be null as well as true or false, and readers must
        /// decide how to treat null.
        /// </summary>
        public bool? ShowClosing { get; set; }
        public bool? EnableSchemeEdit { get; set; }
        public bool? EnableSchemePEdit { get; set; }
        public bool? ShowHalfScheme { get; set; }
        public bool? DoNotShowScheme { get; set; }
        public bool? DoNotShowPrice { get; set; }
    }
}
