/*
 * Users table holding a user's kind, workspace, login credentials, name and address, and tax
 * fields. It also stores Dlno fields, state and city ids, bank details, a location and nullable
 * flags controlling what is shown or editable. Apart from the inherited Id, no column is indexed.
 */
using SQLite;

namespace CRM.Repositories
{
    [Table("Users")]
    public class User : BaseEntity
    {
        public string UserKind { get; set; }
        public string Workspace { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string SalesmanCode { get; set; }
        public string GSTIN { get; set; }
        public string PAN { get; set; }
        /// <summary>
        /// Stored as a string rather than a bool, unlike the flag fields below.
        /// </summary>
        public string DontHavePAN { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Phone { get; set; }
        public string Dlno1 { get; set; }
        public string Dlno2 { get; set; }
        public string Dlno3 { get; set; }
        public string Dlno4 { get; set; }
        /// <summary>
        /// StateId and CityId are nullable ids stored next to the free-text City, so the two can
        /// hold different values.
        /// </summary>
        public long? StateId { get; set; }
        public long? CityId { get; set; }
        public string Bank { get; set; }
        public string IFSCCode { get; set; }
        public string AccountNumber { get; set; }
        public string CorpId { get; set; }
        public string UserId { get; set; }
        public string BankingPassword { get; set; }
        public string VPA { get; set; }
        public bool? ChangePasswordOnLogon { get; set; }
        public bool? IsApproved { get; set; }

        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        /// <summary>
        /// ShowClosing is int? here, but Companion stores a bool? with the same name. Copying one
        /// to the other needs a conversion.
        /// </summary>
        public int? ShowClosing { get; set; }
        /// <summary>
        /// Nullable like the other flags, so null is a third state besides true and false.
        /// </summary>
        public bool? ShowStock { get; set; }

        public bool? EnableSchemeEdit { get; set; }
        public bool? EnableSchemePEdit { get; set; }

        public bool? ShowHalfScheme { get; set; }
        public bool? DoNotShowScheme { get; set; }

        public bool? DoNotShowOutstanding { get; set; }
        public bool? DoNotShowPrice { get; set; }
    }
}
