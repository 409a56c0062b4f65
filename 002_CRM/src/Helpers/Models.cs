/*
 * Defines the records the app exchanges with its server as JSON through Json.NET, along with
 * read-only display getters that turn those fields into text, colour strings and flags for the
 * screens. Most classes only hold properties. The computed getters marked JsonIgnore are left out
 * of serialization and recompute on every read. Many of them read the signed-in user's UserKind on
 * CRMApp.User or app-wide switches such as CRMApp.ShowClosing, ShowScheme and ShowPrices, so the
 * same record can display differently per user and setting. OrderItem recomputes its free quantity
 * from a scheme string on each Quantity change, and the company stockist flag calls the server in
 * the background and rolls back if that call fails.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CRM.Helpers
{
    namespace Models
    {
        /// <summary>
        /// A company whose stockist flag is bound to a check box; INotifyPropertyChanged lets the
        /// view hear when a failed server update restores the earlier flag.
        /// </summary>
        public class ZenvovoCompany : INotifyPropertyChanged
        {
            /// <summary>
            /// In this class the event is raised only by IamAStockist, when a failed server call
            /// restores the earlier value.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Sent along with the stockist request to say which company the new flag belongs to.
            /// </summary>
            public long CompanyId { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
            /// <summary>
            /// Null means no state has been set yet; a change from or to null is stored locally
            /// without any server call.
            /// </summary>
            private bool? iamAStockist;
            public bool? IamAStockist {
                get => iamAStockist;
                set
                {
                    // Writing the same value again does nothing, so a binding that re-sends an
                    // unchanged value starts no request.
                    if(value != iamAStockist)
                    {
                        // A request is made only when both the old and the new value are set, for
                        // example true to false. The first assignment from null, which is what
                        // happens when Json.NET fills the object through this setter, just stores
                        // the value.
                        if(iamAStockist != null && value != null)
                        {
                            // This runs fire-and-forget on a worker. If the call fails, the local
                            // value goes back to the previous one.
                            var previous = iamAStockist;
                            // StartNew with an async lambda returns a task that wraps the inner
                            // task, and neither is awaited or kept. The setter therefore returns
                            // at once, and the assignment below stores the new value before the
                            // request has finished.
                            Task.Factory.StartNew(async ()=>
                            {
                                try
                                {
                                    // CRMApp.User is read when the worker runs, not when the
                                    // setter was called. value.Value cannot fail here because both
                                    // values were checked for null above.
                                    await Services.Api.ZenvovoApi.IamAStockist(
                                        CRMApp.User.Workspace,
                                        CRMApp.User.Username,
                                        CRMApp.User.Password,
                                        value.Value,
                                        CompanyId);
                                }
                                catch (Exception)
                                {
                                    // The server was not updated, so the local value and the check
                                    // box go back unless it has been changed again meanwhile.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Example: the flag is true, and the user sets false and
                                        // then true again. If the first request fails, the field
                                        // is already true again, not the false that request
                                        // carried, so the newer choice stays.
                                        if (iamAStockist == value)
                                        {
                                            iamAStockist = previous;
                                            // The field was changed directly, without going
                                            // through the setter, so no second server call starts.
                                            // This event is what makes the bound check box re-read
                                            // the restored value.
                                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IamAStockist)));
                                        }
                                    });
        
                                }
                            });
                        }
                        // Every real change, including one from or to null, is stored right away,
                        // while any request runs separately.
                        iamAStockist = value;
                    }   
                }
            }
            /// <summary>
            /// True only when a user is signed in with a UserKind equal to "Distributor" in any
            /// letter case. A missing user or kind gives false rather than an exception, and
            /// JsonIgnore keeps the value out of the company's JSON.
            /// </summary>
            [JsonIgnore]
            public bool IsDistributor
            {
                get
                {
                    if (CRMApp.User != null && CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Distributor", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Unlike Company and Generic further down, whose ids are plain longs, the id here is
        /// nullable, so a payload without an id leaves it null instead of 0.
        /// </summary>
        public class ZenvovoGeneric
        {
            public long? GenericId { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
        }
        public class RxCompany
        {
            public long? Id { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
        }
        public class RxGeneric
        {
            public long? Id { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
        }

        /// <summary>
        /// Product row with its generic and company links. MRP and PTR are nullable, so a product
        /// sent without prices arrives with nulls rather than zeros.
        /// </summary>
        public class RxProduct
        {
            public long? Id { get; set; }
            public long? GenericId { get; set; }
            public long? CompanyId { get; set; }
            public string Name { get; set; }
            public string Fullname { get; set; }
            public string Brand { get; set; }
            public string Formation { get; set; }
            public string Strength { get; set; }
            public string Pack { get; set; }
            public string Generic { get; set; }
            public string Company { get; set; }
            public double? MRP { get; set; }
            public double? PTR { get; set; }
        }

        /// <summary>
        /// All three ids are nullable, so a stockist row may arrive without any of its links.
        /// </summary>
        public class RxStockist
        {
            public long? CompanyId { get; set; }
            public long? WorkspaceId { get; set; }
            public long? StockistId { get; set; }
            public string Stockist { get; set; }
            public string Address { get; set; }
            public string City { get; set; }
            public string MobileNo { get; set; }
            public string PhoneNo { get; set; }
        }

        public class RxMember
        {
            public long? Id { get; set; }
            public string Name { get; set; }
            public string Address1 { get; set; }
            public string City { get; set; }
            public string Phone { get; set; }
            public string Mobile { get; set; }
        }

        /// <summary>
        /// Common reply envelope. Data is a plain string, so any structured payload inside it has
        /// to be deserialized a second time by whoever reads it.
        /// </summary>
        public class ResponseModel
        {
            public string Status { get; set; }
            public string Action { get; set; }
            public string Message { get; set; }
            /// <summary>
            /// Json.NET matches properties to JSON keys by name, ignoring case but not spelling, so
            /// this spelling has to stay as it is or the value comes back null.
            /// </summary>
            public string TransationId { get; set; }
            public string Data { get; set; }
        }
        /// <summary>
        /// Id is a plain long, so a missing id reads as 0, while StateId is nullable and can arrive
        /// without a link to a State.
        /// </summary>
        public class City
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string State { get; set; }
            public long? StateId { get; set; }
            public string Remarks { get; set; }
        }
        public class State
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Country { get; set; }
            public string Remarks { get; set; }
        }
        /// <summary>
        /// MinVersion and LatestVersion are strings, so they need parsing before any numeric
        /// comparison, because as text "10" sorts before "9".
        /// </summary>
        public class AppVersion
        {
            public string Name { get; set; }
            public string Package { get; set; }
            public string MinVersion { get; set; }
            public string LatestVersion { get; set; }
            public string Remarks { get; set; }
        }
        public class SignupResponse
        {
            public string Status { get; set; }
            public string UserId { get; set; }
            public string VerificationCode { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// Account profile with contact, statutory, bank and display-permission fields. The two
        /// JsonIgnore getters only build display text and are not sent to the server.
        /// </summary>
        public class User
        {
            public long? Id { get; set; }
            public string Workspace { get; set; }
            public string Username { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Mobile and Phone joined by a comma and a space, for example Mobile "98" and Phone
            /// "22" give "98, 22"; with neither set the result is an empty string.
            /// </summary>
            [JsonIgnore]
            public string CellPhone
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Mobile))
                    {
                        sb.Append(Mobile);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Phone))
                    {
                        sb.Append(Phone);
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Each line is trimmed and stripped of trailing commas before joining. Address1 " Main
            /// Rd, " and Address2 "Sector 4" give "Main Rd, Sector 4" with no doubled comma.
            /// Address3 is not part of the result.
            /// </summary>
            [JsonIgnore]
            public string Address
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(Address1.Trim().TrimEnd(','));
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Address2))
                    {
                        sb.Append(Address2.Trim().TrimEnd(','));
                    }
                    return sb.ToString();
                }
            }
            public string City { get; set; }
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string Address3 { get; set; }
            public string SalesmanCode { get; set; }
            public string GSTIN { get; set; }
            public string PAN { get; set; }
            public string Email { get; set; }
            public string Mobile { get; set; }
            public string Phone { get; set; }
            public string Dlno1 { get; set; }
            public string Dlno2 { get; set; }
            public string Dlno3 { get; set; }
            public string Dlno4 { get; set; }
            public long? StateId { get; set; }
            public long? CityId { get; set; }
            public string Bank { get; set; }
            public string IFSCCode { get; set; }
            public string AccountNumber { get; set; }
            public string VPA { get; set; }
            public string CorpId { get; set; }
            public string UserId { get; set; }
            public bool? ChangePasswordOnLogon { get; set; }
            public bool? IsApproved { get; set; }
            public double? Longitude { get; set; }
            public double? Latitude { get; set; }
            /// <summary>
            /// ShowClosing is an int here but a bool on Companion, so a value cannot be copied
            /// between the two without a conversion.
            /// </summary>
            public int? ShowClosing { get; set; }
            public bool? ShowStock { get; set; }
            public bool? EnableSchemeEdit { get; set; }
            public bool? EnableSchemePEdit { get; set; }
            public bool? ShowHalfScheme { get; set; }
            public bool? DoNotShowScheme { get; set; }
            public bool? DoNotShowOutstanding { get; set; }
            public bool? DoNotShowPrice { get; set; }
        }
        /// <summary>
        /// A trading partner of the signed-in user, with its contact, statutory and bank details,
        /// credit limits, outstanding and per-stage delivery counts. The getters read
        /// CRMApp.User.UserKind without a null check on CRMApp.User, so a user has to be signed in
        /// before any of them is read.
        /// </summary>
        public class Companion
        {
            public long Id { get; set; }
            public string UserId { get; set; }
            public string CompanionId { get; set; }
            public string Code { get; set; }
            public string CompanionCode { get; set; }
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
            public string Dlic1 { get; set; }
            public string Dlic2 { get; set; }
            public string AccountNumber { get; set; }
            public string Bank { get; set; }
            public string IFSCCode { get; set; }
            public string VPA { get; set; }
            public string SalesmanCode { get; set; }
            public double? Receivable { get; set; }
            public bool? IsMapped { get; set; }
            public DateTime? LastUpdated { get; set; }
            public double? Longitude { get; set; }
            public double? Latitude { get; set; }
            public bool? ShowClosing { get; set; }
            public bool? EnableSchemeEdit { get; set; }
            public bool? EnableSchemePEdit { get; set; }
            public bool? ShowHalfScheme { get; set; }
            public bool? DoNotShowScheme { get; set; }
            public bool? DoNotShowPrice { get; set; }
            public bool? IsLocked { get; set; }
            public long? LimitDays { get; set; }
            public double? LimitAmount { get; set; }
            public long? LimitBills { get; set; }
            public long? LimitGraceDays { get; set; }
            public double? Outstanding { get; set; }
            public double? MinimumOrderingAmount { get; set; }
            public double? Distance { get; set; }
            public bool? IsPreferred { get; set; }
            public bool? IsZenvoVoActive { get; set; }
            public long? AccountCount { get; set; }
            public long? PaymentConfigCount { get; set; }
            /// <summary>
            /// Per-stage counts sent by the server; PendingCount and PickupCount look up entries
            /// here by exact stage name.
            /// </summary>
            public List<StageWiseCount> SCount { get; set; }

            /// <summary>
            /// Name followed by a code in parentheses. A "Retailer" user, in any letter case, sees
            /// UserId, and every other kind, including a null kind, sees CompanionCode. Name
            /// "Alpha" with code "C12" gives "Alpha (C12)"; an empty code leaves just the name.
            /// </summary>
            [JsonIgnore]
            public string NameAndCode
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Name);

                    var code = CompanionCode;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        code = UserId;
                    }

                    if (!string.IsNullOrEmpty(code))
                    {
                        sb.Append(" (");
                        sb.Append(code);
                        sb.Append(")");
                    }
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Joins City, Area and the three address lines, in that order, with ", " and skips
            /// empty parts. The sb.Length test decides whether a separator is needed, so an empty
            /// City with Area "North" and Address1 "Lane 4" gives "North, Lane 4" with no leading
            /// comma.
            /// </summary>
            [JsonIgnore]
            public string CityAddress
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(City))
                    {
                        sb.Append(City);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(Area))
                    {
                        sb.Append(", ");
                        sb.Append(Area);
                    }
                    else if (!string.IsNullOrEmpty(Area))
                    {
                        sb.Append(Area);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(", ");
                        sb.Append(Address1);
                    }
                    else if (!string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(Address1);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(Address2))
                    {
                        sb.Append(", ");
                        sb.Append(Address2);
                    }
                    else if (!string.IsNullOrEmpty(Address2))
                    {
                        sb.Append(Address2);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(Address3))
                    {
                        sb.Append(", ");
                        sb.Append(Address3);
                    }
                    else if (!string.IsNullOrEmpty(Address3))
                    {
                        sb.Append(Address3);
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Cell and Phone joined by ", ", built the same way as User.CellPhone.
            /// </summary>
            [JsonIgnore]
            public string CellPhone
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Cell))
                    {
                        sb.Append(Cell);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Phone))
                    {
                        sb.Append(Phone);
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Starts false and becomes true only for a "Retailer" user; a mapped companion turns
            /// it back off. So a retailer with IsMapped null or false gets true, a retailer with a
            /// mapped companion gets false, and any other kind gets false whatever IsMapped holds.
            /// </summary>
            [JsonIgnore]
            public bool CanSendRequest
            {
                get
                {
                    bool sendRequest = false;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sendRequest = true;
                    }
                    if (IsMapped != null)
                    {
                        if (IsMapped == true)
                        {
                            sendRequest = false;
                        }
                    }
                    return sendRequest;
                }
            }
            /// <summary>
            /// Starts true, the opposite default to CanSendRequest, and is turned off for
            /// "Retailer" and "Salesman" users and for mapped companions. A null UserKind matches
            /// neither kind, so such a user can add any unmapped companion.
            /// </summary>
            [JsonIgnore]
            public bool CanAddCustomer
            {
                get
                {
                    bool addCustomer = true;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addCustomer = false;
                    }
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Salesman", StringComparison.InvariantCultureIgnoreCase))
                    {
                        addCustomer = false;
                    }
                    if (IsMapped != null)
                    {
                        if (IsMapped == true)
                        {
                            addCustomer = false;
                        }
                    }
                    return addCustomer;
                }
            }
            /// <summary>
            /// HTML fragment with one italic-labelled line each for GSTIN, PAN and the DL pair. A
            /// "&lt;br/&gt;" is written only when text already precedes it, so the lines are
            /// separated but never start with a break. GSTIN "G1" with only Dlic2 "D2" gives
            /// "&lt;i&gt;GSTIN: &lt;/i&gt;G1&lt;br/&gt;&lt;i&gt;DL: &lt;/i&gt;D2".
            /// </summary>
            [JsonIgnore]
            public string Statutory
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(GSTIN))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("<br/>");
                        }
                        sb.Append("<i>GSTIN: </i>");
                        sb.Append(GSTIN);
                    }
                    if (!string.IsNullOrEmpty(PAN))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("<br/>");
                        }
                        sb.Append("<i>PAN: </i>");
                        sb.Append(PAN);
                    }
                    if (!string.IsNullOrEmpty(Dlic1) || !string.IsNullOrEmpty(Dlic2))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("<br/>");
                        }
                        sb.Append("<i>DL: </i>");
                        if (!string.IsNullOrEmpty(Dlic1))
                        {
                            sb.Append(Dlic1);
                        }
                        // The comma goes in only when both Dlic fields are present, so a single
                        // value stands alone without a separator.
                        if (!string.IsNullOrEmpty(Dlic1) && !string.IsNullOrEmpty(Dlic2))
                        {
                            sb.Append(", ");
                        }
                        if (!string.IsNullOrEmpty(Dlic2))
                        {
                            sb.Append(Dlic2);
                        }
                    }
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Count taken from the SCount entry whose Stage is exactly "Out-for-delivery"
            /// (case-sensitive). No list, no matching entry or a null count each give 0, and the
            /// long is then narrowed to int for binding.
            /// </summary>
            [JsonIgnore]
            public int PendingCount
            {
                get
                {
                    long count = 0;
                    // The null-conditional operator turns a missing SCount into a null item
                    // instead of an exception.
                    var item = SCount?.Where(x => x.Stage == "Out-for-delivery")?.FirstOrDefault();
                    if (item != null)
                    {
                        count = item.Count.GetValueOrDefault();
                    }
                    return (int)count;
                }
            }
            /// <summary>
            /// Same lookup as PendingCount, but for the "Shipped" stage.
            /// </summary>
            [JsonIgnore]
            public int PickupCount
            {
                get
                {
                    long count = 0;
                    var item = SCount?.Where(x => x.Stage == "Shipped")?.FirstOrDefault();
                    if (item != null)
                    {
                        count = item.Count.GetValueOrDefault();
                    }
                    return (int)count;
                }
            }
        }
        /// <summary>
        /// Companion matches Stage by exact, case-sensitive text, so the server's stage names have
        /// to be spelled the same way.
        /// </summary>
        public class StageWiseCount
        {
            public string Stage { get; set; }
            public virtual long? Count { get; set; }
        }
        public class Company
        {
            public long CompanyId { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
        }
        public class Generic
        {
            public long GenericId { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }
        }
        /// <summary>
        /// Catalogue item combined with stock, scheme, supplier, last-order and image details. Its
        /// display getters read app-wide switches (CRMApp.ShowClosing, ShowScheme, ShowPrices), and
        /// the class raises no change events, so a view sees new output only when it reads the
        /// getters again.
        /// </summary>
        public class Product
        {
            public long? Id { get; set; }

            public string ProductCode { get; set; }
            public string FavCode { get; set; }

            public string ProductName { get; set; }
            public string ProductPack { get; set; }
            public string CompanyName { get; set; }
            public string GenericName { get; set; }
            // The lowercased name, which the order screen's contains search looks in.
            [JsonIgnore]
            public string NormalizedDesc => (ProductName ?? string.Empty).ToLower();

            public double? PTS { get; set; }
            public double? PTR { get; set; }
            public double? MRP { get; set; }

            /// <summary>
            /// Closing stock. Every getter below reads it through GetValueOrDefault, so null
            /// behaves exactly like 0.
            /// </summary>
            public double? Closing { get; set; }
            public double? Price { get; set; }
            /// <summary>
            /// Raw scheme text that ApplicableScheme builds on; OrderItem later parses the first
            /// comma-separated entry of that result as buy+free.
            /// </summary>
            public string Schemes { get; set; }
            public DateTime? SchemeStartDate { get; set; }
            public DateTime? SchemeExpiryDate { get; set; }
            public double? SchemeQuantity { get; set; }
            public double? SchemeFreeQuantity { get; set; }
            public double? MinQuantity { get; set; }
            public double? SchemePercentage { get; set; }
            public double? MinDiscount { get; set; }
            public double? MaxDiscount { get; set; }
            public string SchemeRemarks { get; set; }

            public DateTime? LastUpdated { get; set; }
            public DateTime? ClosingUpdated { get; set; }

            public long? GenericId { get; set; }
            public long? CompanyId { get; set; }
            public long? MoleculeId { get; set; }
            public string Fullname { get; set; }
            public string Brand { get; set; }
            public string Strength { get; set; }
            public string Formation { get; set; }
            public string Therapy { get; set; }

            public string SupplierId { get; set; }
            public string Supplier { get; set; }
            public string SupplierPhone { get; set; }
            public string SupplierCell { get; set; }
            /// <summary>
            /// Supplier with SupplierId in parentheses, for example "S (12)". With no supplier
            /// name, the id stands alone without parentheses, and with no id only the name is
            /// shown.
            /// </summary>
            [JsonIgnore]
            public string SupplierAndCode
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Supplier);

                    var code = SupplierId;
                    if (!string.IsNullOrEmpty(code))
                    {
                        if (!string.IsNullOrEmpty(Supplier))
                        {
                            sb.Append(" (");
                        }
                        sb.Append(code);
                        if (!string.IsNullOrEmpty(Supplier))
                        {
                            sb.Append(")");
                        }
                    }

                    return sb.ToString();
                }
            }

            public long? Seq { get; set; }
            public string LastOrderNumber { get; set; }
            public DateTime? LastOrderDate { get; set; }
            public double? LastOrderQty { get; set; }
            public string Title { get; set; }
            public string WidgetType { get; set; }
            public long? ScheduleId { get; set; }
            public string Schedule { get; set; }
            public string HSN { get; set; }
            public int? GST { get; set; }
            public string Description { get; set; }
            public long? CategoryId { get; set; }
            public string Category { get; set; }
            public long? FormationId { get; set; }

            public string ImageUrl { get; set; }
            /// <summary>
            /// First image URL with width and height 100 added as query parameters. "a.jpg" becomes
            /// "a.jpg?w=100&amp;h=100", while "a.jpg?v=2" already has a query and becomes
            /// "a.jpg?v=2&amp;w=100&amp;h=100". With no images, the fixed name medicine2.png is
            /// returned.
            /// </summary>
            [JsonIgnore]
            public string ThumbImage
            {
                get
                {
                    if (ImageUrls != null && ImageUrls.Count > 0)
                    {
                        var imageUrl = ImageUrls.FirstOrDefault();

                        if (imageUrl.Contains("?"))
                        {
                            return string.Format("{0}&w=100&h=100", imageUrl);
                        }
                        return string.Format("{0}?w=100&h=100", imageUrl);
                    }

                    return "medicine2.png";
                }
            }

            public double? TotalRatecount { get; set; }
            public int? CustomerRatecount { get; set; }
            public string CustomerUniqueId { get; set; }
            public DateTime? CreatedOn { get; set; }
            public List<Product> RecentViewItems { get; set; }
            public List<string> ImageUrls { get; set; }

            /// <summary>
            /// Trimmed name and pack joined by ", ", for example " Tab X " and "10s" give "Tab X,
            /// 10s".
            /// </summary>
            [JsonIgnore]
            public string ProductAndPack
            {
                get
                {
                    var closing = Closing.GetValueOrDefault();
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(ProductName))
                    {
                        sb.Append(ProductName.Trim());
                    }
                    if (!string.IsNullOrEmpty(ProductPack))
                    {
                        sb.Append(", ");
                        sb.Append(ProductPack.Trim());
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Colour from stock level: a closing of 0, which includes a missing value, gets
            /// "#F03030", up to 10 gets "#003080", and above 10 gets "#008030". So closing 7 gives
            /// "#003080" and 11 gives "#008030".
            /// </summary>
            [JsonIgnore]
            public string ProductAndPackTextColor
            {
                get
                {
                    var closing = Closing.GetValueOrDefault();
                    StringBuilder sb = new StringBuilder();
                    if (closing == 0)
                    {
                        sb.Append("#F03030");
                    }
                    else if (closing <= 10)
                    {
                        sb.Append("#003080");
                    }
                    else
                    {
                        sb.Append("#008030");
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// Empty for a row without a ProductCode. Otherwise CRMApp.ShowClosing chooses between
            /// the quantity and a yes/no. When it is on, closing 12.6 prints "13" because "{0:0}"
            /// rounds to a whole number; when it is off, 0 prints "No" and every other value prints
            /// "Yes".
            /// </summary>
            [JsonIgnore]
            public string Stock
            {
                get
                {
                    if (string.IsNullOrEmpty(ProductCode))
                    {
                        return string.Empty;
                    }
                    var closing = Closing.GetValueOrDefault();
                    StringBuilder sb = new StringBuilder();
                    if (closing == 0)
                    {
                        if (CRMApp.ShowClosing)
                        {
                            sb.Append(string.Format("{0:0}", closing));
                        }
                        else
                        {
                            sb.Append("No");
                        }
                    }
                    else if (closing > 0 && closing <= 10)
                    {
                        if (CRMApp.ShowClosing)
                        {
                            sb.Append(string.Format("{0:0}", closing));
                        }
                        else
                        {
                            sb.Append("Yes");
                        }
                    }
                    else
                    {
                        if (CRMApp.ShowClosing)
                        {
                            sb.Append(string.Format("{0:0}", closing));
                        }
                        else
                        {
                            sb.Append("Yes");
                        }
                    }

                    return sb.ToString();
                }
            }
            /// <summary>
            /// Empty unless CRMApp.ShowScheme is on. Then it is the Schemes text, with a "-50%"
            /// entry for a positive MinQuantity appended only when a scheme exists, so Schemes
            /// "10+1" with MinQuantity 5 gives "10+1, 5-50%". OrderItem.FreeString shows "50%" when
            /// the ordered quantity equals that MinQuantity.
            /// </summary>
            [JsonIgnore]
            public string ApplicableScheme
            {
                get
                {
                    if (CRMApp.ShowScheme)
                    {
                        string ret = Schemes ?? string.Empty;
                        if (MinQuantity != null && MinQuantity > 0 && !string.IsNullOrEmpty(ret))
                        {
                            ret += string.Format(", {0}-50%", MinQuantity);
                        }
                        return ret;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// SupplierCell and SupplierPhone joined by ", ", with the separator written only
            /// between values that are present.
            /// </summary>
            [JsonIgnore]
            public string CellPhone
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(SupplierCell))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(SupplierCell);
                    }
                    if (!string.IsNullOrEmpty(SupplierPhone))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(SupplierPhone);
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// PTR to two decimals when CRMApp.ShowPrices is on, otherwise "-". A null PTR formats
            /// as an empty string, not "0.00".
            /// </summary>
            [JsonIgnore]
            public string FormattedPrice
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    if (CRMApp.ShowPrices)
                    {
                        sb.Append(string.Format("{0:0.00}", PTR));
                    }
                    else
                    {
                        sb.Append("-");
                    }

                    return sb.ToString();
                }
            }
        }
        /// <summary>
        /// Closing stock for one product code with the time it was updated; the field names match
        /// Closing and ClosingUpdated on Product.
        /// </summary>
        public class Stock
        {
            public string ProductCode { get; set; }
            public double? Closing { get; set; }
            public DateTime? ClosingUpdated { get; set; }
        }
        public class UpdateEntity
        {
            public long Id { get; set; }
            public Guid UniqueId { get; set; }
            public string OrderNumber { get; set; }
        }
        /// <summary>
        /// One unpaid document in a payment list. Selected is view state for a check box and is
        /// kept out of JSON.
        /// </summary>
        public class Outstanding : INotifyPropertyChanged
        {
            private bool selected;

            public string SupplierId { get; set; }
            public string BuyerId { get; set; }
            public string CompanionId { get; set; }
            public string Code { get; set; }
            public string DocumentNumber { get; set; }
            public DateTime? DocumentDate { get; set; }
            public double? Amount { get; set; }
            public double? PendingAmount { get; set; }
            public double? CummTotal { get; set; }

            public double? Discount { get; set; } // Prompt Pay Discount
            public double? DiscountAmount { get; set; }// Prompt Pay Discount Amount

            [JsonIgnore]
            public bool Selected
            {
                get { return selected; }
                set
                {
                    // Raising the event only on a real change stops a two-way binding from echoing
                    // the same value back in a loop.
                    if (value != selected)
                    {
                        selected = value;
                        OnPropertyChanged("Selected");
                    }
                }
            }
            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        /// <summary>
        /// A payment across one or more documents, whose per-document lines are in Items.
        /// TransationId keeps the same spelling as in ResponseModel, because Json.NET matches it by
        /// name.
        /// </summary>
        public class AppPayment
        {
            public string BuyerId { get; set; }
            public string SupplierId { get; set; }
            public string CompanionId { get; set; }
            public string Code { get; set; }
            public DateTime? PaymentDate { get; set; }
            public double? PaymentAmount { get; set; } // NetToPay
            public double? GrossAmount { get; set; }
            public double? DiscountAmount { get; set; } // Prompt Pay Discount Amount
            public double? ConveniencePerc { get; set; }
            public double? ConvenienceAmount { get; set; }
            public long? PaymentAccountId { get; set; }
            public bool? IsSkipped { get; set; }
            public string Status { get; set; }
            public string TransationId { get; set; }
            public List<AppPaymentItem> Items { get; set; }
        }
        public class AppPaymentItem
        {
            public string BuyerId { get; set; }
            public string SupplierId { get; set; }
            public string CompanionId { get; set; }
            public string Code { get; set; }
            public string DocumentNumber { get; set; }
            public DateTime? DocumentDate { get; set; }
            public double? Amount { get; set; }
            public double? PendingAmount { get; set; }
            public double? CummTotal { get; set; }
            public DateTime? PaymentDate { get; set; }
            public double? PaymentAmount { get; set; }
            public double? GrossAmount { get; set; }
            public double? DiscountPerc { get; set; }
            public double? DiscountAmount { get; set; }
            public long? PaymentAccountId { get; set; }
            public bool? IsSkipped { get; set; }
            public string Status { get; set; }
        }
        /// <summary>
        /// Json.NET writes and reads a byte[] as a base64 string, so bytes arrives already decoded.
        /// It also matches the lower-case name to its JSON key without regard to case.
        /// </summary>
        public class ExportPdf
        {
            public string Status { get; set; }
            public string Message { get; set; }
            public byte[] bytes { get; set; }
        }
        public class Ledger
        {
            public string UserId { get; set; }
            public string CompanionCode { get; set; }
            public string CompanionId { get; set; }
            public DateTime? Date { get; set; }
            public double? DRAmount { get; set; }
            public double? CRAmount { get; set; }
            public double? Balance { get; set; }
            public string Remarks { get; set; }
            // Dynamic fields
            public string Amount
            {
                // HTML fragment showing the debit amount when positive, otherwise the credit
                // amount, otherwise "-", with a font tag for each positive side. DRAmount 150 with
                // CRAmount null gives "<font color='#707000'>150.00</font>". When both sides are
                // positive, both tags wrap the debit figure. Without JsonIgnore, Json.NET also
                // writes this value when a Ledger is serialized.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (DRAmount != null && DRAmount.Value > 0)
                    {
                        sb.Append("<font color='#707000'>");
                    }
                    if (CRAmount != null && CRAmount.Value > 0)
                    {
                        sb.Append("<font color='#008080'>");
                    }
                    if (DRAmount != null && DRAmount.Value > 0)
                    {
                        sb.Append(string.Format("{0:0.00}", DRAmount.Value));
                    }
                    else if (CRAmount != null && CRAmount.Value > 0)
                    {
                        sb.Append(string.Format("{0:0.00}", CRAmount.Value));
                    }
                    else
                    {
                        sb.Append("-");
                    }
                    if (DRAmount != null && DRAmount.Value > 0)
                    {
                        sb.Append("</font>");
                    }
                    if (CRAmount != null && CRAmount.Value > 0)
                    {
                        sb.Append("</font>");
                    }
                    return sb.ToString();
                }
            }
            public string BalanceAmount
            {
                // A positive balance reads as credit, so 250 gives "250.00 Cr". A negative balance
                // shows its absolute value as debit inside a font tag, so -80 gives "<font
                // color='#707000'>80.00 Db</font>". Zero or null gives "-".
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (Balance != null && Balance.Value < 0)
                    {
                        sb.Append("<font color='#707000'>");
                    }
                    if (Balance != null && Balance.Value > 0)
                    {
                        sb.Append(string.Format("{0:0.00} Cr", Balance.Value));
                    }
                    else if (Balance != null && Balance.Value < 0)
                    {
                        sb.Append(string.Format("{0:0.00} Db", -Balance.Value));
                    }
                    else
                    {
                        sb.Append("-");
                    }
                    if (Balance != null && Balance.Value < 0)
                    {
                        sb.Append("</font>");
                    }
                    return sb.ToString();
                }
            }
        }

        public class DeliverySheets
        {
            public virtual string UserId { get; set; }
            public virtual string Ref { get; set; }
            public virtual DateTime? Date { get; set; }
            public virtual string DeliverymanCode { get; set; }
            public virtual string DeliverymanName { get; set; }
            public virtual long? CompletedCount { get; set; }
            public virtual long? PendingCount { get; set; }
            public virtual DateTime? LastUpdated { get; set; }
        }
        /// <summary>
        /// One bill on a delivery sheet with customer contact, location, delivery and receipt
        /// details, plus attached Documents. Most members are virtual, so a subclass can override
        /// them, and the JsonIgnore getters are used only for display.
        /// </summary>
        public class DeliverySheet
        {
            public virtual long? Id { get; set; }
            public virtual string UserId { get; set; }
            public virtual string Ref { get; set; }
            public virtual DateTime? Date { get; set; }
            public virtual string BillNumber { get; set; }
            public virtual DateTime? BillDate { get; set; }
            public virtual string DeliverymanCode { get; set; }
            public virtual double? BillAmount { get; set; }
            public virtual string CompanionId { get; set; }
            public virtual string CustomerCode { get; set; }
            public virtual string Type { get; set; }
            public virtual string PaymentType { get; set; }
            public virtual string Stage { get; set; }
            public virtual string PaymentStatus { get; set; }
            public virtual long? ItemCount { get; set; }
            public virtual DateTime? LastUpdated { get; set; }
            public virtual string Remarks { get; set; }
            public virtual string BuyerRemarks { get; set; }
            public virtual bool? HasBuyerConfirmed { get; set; }
            public virtual string CustomerName { get; set; }
            public virtual string SupplierName { get; set; }
            public virtual string Address1 { get; set; }
            public virtual string Address2 { get; set; }
            public virtual string Address3 { get; set; }
            [JsonIgnore]
            public string Address
            {
                // The three address lines joined with ", ", for example "Shop 3", "Market Rd" and
                // "Ward 2" give "Shop 3, Market Rd, Ward 2".
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(Address1);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Address2))
                    {
                        sb.Append(Address2);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Address3))
                    {
                        sb.Append(Address3);
                    }
                    return sb.ToString();
                }
            }
            public virtual string City { get; set; }
            public virtual string Mobile { get; set; }
            public virtual string Phone { get; set; }
            [JsonIgnore]
            public string MobileNPhone
            {
                // Mobile and Phone joined by ", ", the same way as User.CellPhone.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Mobile))
                    {
                        sb.Append(Mobile);
                    }
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    if (!string.IsNullOrEmpty(Phone))
                    {
                        sb.Append(Phone);
                    }
                    return sb.ToString();
                }
            }
            public virtual string GSTIN { get; set; }
            public virtual string Dlic1 { get; set; }
            public virtual string Dlic2 { get; set; }
            public double? Longitude { get; set; }
            public double? Latitude { get; set; }
            [JsonIgnore]
            public bool HasGeoLocation
            {
                // Both coordinates have to be present and non-zero, so a 0,0 point counts as
                // having no location.
                get
                {
                    if (Latitude != null && Latitude != 0 && Longitude != null && Longitude != 0)
                    {
                        return true;
                    }
                    return false;
                }
            }

            public virtual string DeliverymanName { get; set; }
            public virtual string DeliverymanMobile { get; set; }
            public DateTime? DeliveredOn { get; set; }
            public virtual string RecipientName { get; set; }
            public virtual string RecipientMobile { get; set; }
            public virtual string ReceiptMode { get; set; }
            /// <summary>
            /// Unlike the other amounts, this is a plain double: a missing JSON key leaves it at 0,
            /// and a JSON null for it makes Json.NET throw while converting.
            /// </summary>
            public virtual double ReceiptAmount { get; set; }
            public virtual string ReceiptBank { get; set; }
            public virtual string ReceiptChequeNumber { get; set; }
            public virtual string ReceiptUTR { get; set; }
            public List<Document> Documents { get; set; }
        }
        /// <summary>
        /// Order header. Its display getters pick the Supplier or Buyer side from
        /// CRMApp.User.UserKind: a "Retailer" sees the supplier, and any other kind sees the buyer.
        /// OrderItems is JsonIgnore, so it is never filled from the server's JSON and has to be
        /// attached separately.
        /// </summary>
        public class Order
        {
            public string OrderNumber { get; set; }
            /// <summary>
            /// A plain DateTime, so a missing key reads as DateTime.MinValue rather than null.
            /// </summary>
            public DateTime OrderDate { get; set; }
            public string Source { get; set; }
            public string CreatedBy { get; set; }

            public string SupplierId { get; set; }
            public string Supplier { get; set; }

            public string BuyerId { get; set; }
            public string Buyer { get; set; }

            public string Address1 { get; set; }

            public string City { get; set; }
            public string Area { get; set; }

            public long? ProductCount { get; set; }
            public long? SuppliedCount { get; set; }
            public double? Amount { get; set; }
            public DateTime? ReceivedOn { get; set; }
            public DateTime? TakenOn { get; set; }
            public string Remarks { get; set; }

            [JsonIgnore]
            public List<OrderItem> OrderItems { get; set; }
            [JsonIgnore]
            public string Companion
            {
                // Name and id of the other party: for a Retailer, Supplier with SupplierId, and
                // otherwise Buyer with BuyerId. Buyer "B" with id "7" gives "B (7)", and an empty
                // id leaves only the name.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    var companion = Buyer;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        companion = Supplier;
                    }

                    sb.Append(companion);
                    var companionId = BuyerId;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        companionId = SupplierId;
                    }
                    if (!string.IsNullOrEmpty(companionId))
                    {
                        sb.Append(" (");
                        sb.Append(companionId);
                        sb.Append(")");
                    }
                    return sb.ToString();
                }
            }
            [JsonIgnore]
            public string CompanionId
            {
                // Same choice as Companion, without the name: SupplierId for a retailer and
                // BuyerId for everyone else.
                get
                {
                    var companionId = BuyerId;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        companionId = SupplierId;
                    }
                    return companionId;
                }
            }
            [JsonIgnore]
            public string CompanionTextColor
            {
                // Colour by how much of the order has been supplied. None supplied (null or 0)
                // gives "Black", some but fewer than ProductCount gives "#003080", and any other
                // case gives "#008030". So 5 products with 2 supplied give "#003080", and 5 with 5
                // give "#008030".
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (SuppliedCount == null || SuppliedCount == 0)
                    {
                        sb.Append("Black");
                    }
                    else if (ProductCount != null && SuppliedCount != null && SuppliedCount > 0 && SuppliedCount < ProductCount)
                    {
                        sb.Append("#003080");
                    }
                    else
                    {
                        sb.Append("#008030");
                    }
                    return sb.ToString();
                }
            }
            [JsonIgnore]
            public string TakenFlag
            {
                // Time the order was taken, as "T:HH:mm" in 24-hour form, so 14:05 gives
                // "T:14:05". An untaken order reads "T:00:00", and TakenFlagTextColor colours it
                // differently from a real midnight.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (TakenOn != null)
                    {
                        sb.Append(string.Format("T:{0:HH:mm}", TakenOn));
                    }
                    else
                    {
                        sb.Append(string.Format("T:00:00"));
                    }
                    return sb.ToString();
                }
            }
            [JsonIgnore]
            public string TakenFlagTextColor
            {
                // DateTime.MinValue is treated like null, so a default date from the server also
                // shows as not taken.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (TakenOn == null || TakenOn == DateTime.MinValue)
                    {
                        sb.Append("#F03030");
                    }
                    else
                    {
                        sb.Append("Black");
                    }
                    return sb.ToString();
                }
            }

            [JsonIgnore]
            public string SupplierAndCode
            {
                // Unlike Product.SupplierAndCode, the id is always in parentheses, with a space
                // only after a supplier name: "S (12)", or "(12)" when there is no name.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Supplier))
                    {
                        sb.Append(Supplier);
                    }
                    if (!string.IsNullOrEmpty(SupplierId))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" ");
                        }
                        sb.Append("(");
                        sb.Append(SupplierId);
                        sb.Append(")");
                    }

                    return sb.ToString();
                }
            }

            [JsonIgnore]
            public string CityAddress
            {
                // Area, City and Address1, in that order, skipping empty parts. The order differs
                // from Companion.CityAddress, which starts with City. Area "North", an empty City
                // and Address1 "Lane 4" give "North, Lane 4".
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Area))
                    {
                        sb.Append(Area);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(City))
                    {
                        sb.Append(", ");
                        sb.Append(City);
                    }
                    else if (!string.IsNullOrEmpty(City))
                    {
                        sb.Append(City);
                    }
                    if (sb.Length > 0 && !string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(", ");
                        sb.Append(Address1);
                    }
                    else if (!string.IsNullOrEmpty(Address1))
                    {
                        sb.Append(Address1);
                    }
                    return sb.ToString();
                }
            }
        }
        /// <summary>
        /// An order line whose Quantity setter recomputes free goods and announces the quantity,
        /// amount and free-quantity text to bound views. ApplicableScheme and MinQuantity are
        /// JsonIgnore and have to be set before Quantity, because the setter reads them at the
        /// moment the quantity changes.
        /// </summary>
        public class OrderItem : INotifyPropertyChanged
        {
            public long? Id { get; set; }
            public long? Ref { get; set; }
            public string OrderNumber { get; set; }
            public DateTime? OrderDate { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string ProductPack { get; set; }
            /// <summary>
            /// Scheme text such as "10+1, 5-50%", of which only the part before the first comma is
            /// parsed. The Quantity setter replaces a null here with an empty string.
            /// </summary>
            [JsonIgnore]
            public string ApplicableScheme { get; set; }

            /// <summary>
            /// FreeString compares Quantity against this to decide whether to show "50%".
            /// </summary>
            [JsonIgnore]
            public double? MinQuantity { get; set; }

            private double quantity;
            public double Quantity
            {
                get => quantity;
                set
                {
                    // Because equal values are skipped, entering the same quantity again does not
                    // recompute free goods, even if ApplicableScheme has changed since.
                    if (value != quantity)
                    {
                        quantity = value;
                        OnPropertyChanged("Quantity");
                        // Amount is derived from Quantity, so its change is raised in the same
                        // step.
                        OnPropertyChanged("Amount");

                        // Free goods are reset first, so a zero or negative quantity, a scheme
                        // without a '+', or text that fails to parse all leave FreeQuantity at 0.
                        FreeQuantity = 0;
                        if (quantity > 0)
                        {
                            var finalQuantity = quantity;
                            double finalFree = 0;
                            try
                            {
                                if (string.IsNullOrEmpty(ApplicableScheme))
                                {
                                    ApplicableScheme = string.Empty;
                                }
                                // Split always returns at least one element, so [0] works even on
                                // an empty string; "10+1, 5-50%" yields "10+1".
                                var scheme = ApplicableScheme.Split(',')[0]; // Take the 1st array value only
                                // The scheme has the form buy+free. Without a '+', the array has
                                // length 1 and no free goods follow. Double.TryParse accepts
                                // surrounding spaces, so " 10 + 1" parses as 10 and 1.
                                string[] buy_free = scheme.Split('+');

                                double buyQuantity;
                                double freeQuantity;
                                if (buy_free.Length > 1 && Double.TryParse(buy_free[0], out buyQuantity) && Double.TryParse(buy_free[1], out freeQuantity))
                                {
                                    // Rule one: the quantity is an exact multiple of the buy
                                    // quantity, so free goods scale with it. With scheme 10+1,
                                    // quantity 20 gives 20/10*1 = 2 free.
                                    if (finalQuantity / buyQuantity == Math.Floor(finalQuantity / buyQuantity))
                                    {
                                        // Exact multiple of the buy quantity
                                        finalFree = finalQuantity / buyQuantity * freeQuantity;
                                    }
                                    else if (finalQuantity / (buyQuantity + freeQuantity) == Math.Floor(finalQuantity / (buyQuantity + freeQuantity)))
                                    {
                                        // Rule two: the quantity is an exact multiple of buy+free
                                        // and is read as already including the free goods.
                                        // Quantity 22 with 10+1: 22/10 is 2.2, but 22/11 is 2, so
                                        // the billed part is 10*2 = 20 and 22-20 = 2 are free.
                                        finalQuantity = buyQuantity * Math.Floor(finalQuantity / (buyQuantity + freeQuantity));
                                        finalFree = quantity - finalQuantity;
                                    }
                                    else if (finalQuantity / (buyQuantity + freeQuantity) >= 1)
                                    {
                                        // Remaining as Free
                                        finalFree = Math.Floor(finalQuantity / (buyQuantity + freeQuantity)) * freeQuantity;
                                        // Rule three applies once the quantity covers at least one
                                        // whole buy+free block. Free goods are the number of whole
                                        // blocks times free, so 25 with 10+1 gives floor(25/11)*1
                                        // = 2 free.
                                        if (finalQuantity / (buyQuantity + freeQuantity) > Math.Floor(finalQuantity / (buyQuantity + freeQuantity)))
                                        {
                                            finalQuantity -= finalFree;
                                        }
                                    }
                                    else if (finalQuantity / buyQuantity >= 1)
                                    {
                                        // Remaining as Free
                                        finalFree = Math.Floor(finalQuantity / buyQuantity) * freeQuantity;
                                        // Rule four covers at least one buy but less than one
                                        // buy+free block. 12 with 10+5 gives 12/10 = 1.2 and 12/15
                                        // = 0.8, so floor(1.2)*5 = 5 free. A quantity below the
                                        // buy amount, such as 5 with 10+1, matches no rule and
                                        // gets none.
                                        if (finalQuantity / buyQuantity > Math.Floor(finalQuantity / buyQuantity))
                                        {
                                            finalQuantity -= finalFree;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }

                            // Only the free count is stored. Quantity keeps the value that was
                            // entered, so the billed/free split in rule two does not change
                            // Quantity.
                            FreeQuantity = finalFree;
                        }

                        // FreeQuantity is an auto-property and raises nothing itself, so its
                        // change and FreeString are announced here, including when the quantity
                        // dropped to zero.
                        OnPropertyChanged("FreeQuantity");
                        OnPropertyChanged("FreeString");
                    }
                }
            }
            /// <summary>
            /// Assigning this directly, as Clone does, raises no change event and does not go
            /// through the scheme rules.
            /// </summary>
            public double? FreeQuantity { get; set; }
            /// <summary>
            /// "50%" when a positive quantity equals MinQuantity, matching the "-50%" entry that
            /// Product.ApplicableScheme adds; otherwise the free quantity as text, where null gives
            /// an empty string. MinQuantity 5 with Quantity 5 gives "50%", and Quantity 20 with 2
            /// free gives "2". Without JsonIgnore, this is also written when the item is
            /// serialized.
            /// </summary>
            public string FreeString
            {
                get
                {
                    if (Quantity > 0 && Quantity == MinQuantity)
                    {
                        return string.Format("50%");
                    }
                    return string.Format("{0}", FreeQuantity);
                }
            }
            public string BuyerId { get; set; }
            public string SupplierId { get; set; }
            public double? SchemePercentage { get; set; }
            public double? DiscountPercentage { get; set; }
            public string DeliveryMode { get; set; }
            public string DeliveryOption { get; set; }
            public Guid? UniqueId { get; set; }
            public string Remarks { get; set; }
            public bool? IsHalfScheme { get; set; }
            public double? MRP { get; set; }
            public double? PTR { get; set; }
            public string InvoiceNumber { get; set; }
            public double? SuppliedQty { get; set; }
            public string Buyer { get; set; }
            public string Supplier { get; set; }
            public string CreatedBy { get; set; }

            public List<string> ImageUrls { get; set; }
            /// <summary>
            /// Same query-string rule as Product.ThumbImage, but at 60 by 60, for example "a.jpg"
            /// becomes "a.jpg?w=60&amp;h=60".
            /// </summary>
            [JsonIgnore]
            public string ThumbImage
            {
                get
                {
                    if (ImageUrls != null && ImageUrls.Count > 0)
                    {
                        var imageUrl = ImageUrls.FirstOrDefault();
                        if (imageUrl.Contains("?"))
                        {
                            return string.Format("{0}&w=60&h=60", imageUrl);
                        }
                        return string.Format("{0}?w=60&h=60", imageUrl);
                    }
                    return "medicine2.png";
                }
            }
            /// <summary>
            /// IsDraft and the sync and time fields that follow are JsonIgnore, so they stay on the
            /// device and never travel in the order JSON.
            /// </summary>
            [JsonIgnore]
            public bool? IsDraft { get; set; }
            [JsonIgnore]
            public DateTime? CreatedOn { get; set; }
            [JsonIgnore]
            public bool? Sync { get; set; }
            [JsonIgnore]
            public DateTime? SyncOn { get; set; }
            [JsonIgnore]
            public DateTime? TakenOn { get; set; }

            [JsonIgnore]
            public string ProductAndPack
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(ProductName))
                    {
                        sb.Append(ProductName.Trim());
                    }
                    if (!string.IsNullOrEmpty(ProductPack))
                    {
                        sb.Append(", ");
                        sb.Append(ProductPack.Trim());
                    }

                    return sb.ToString();
                }
            }
            /// <summary>
            /// Quantity followed by the free goods after a plus when there are any, so 20 with 2
            /// free gives "20+2", and with none just "20".
            /// </summary>
            [JsonIgnore]
            public string QuantityAndFree
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("{0}", Quantity));
                    if (FreeQuantity != null && FreeQuantity > 0)
                    {
                        sb.Append("+");
                        sb.Append(string.Format("{0}", FreeQuantity));
                    }
                    return sb.ToString();
                }
            }
            /// <summary>
            /// A line that is already supplied or invoiced gets "#008080". Otherwise, if the parent
            /// Order is partly supplied, the line gets "#F03030", and in all other cases "Black".
            /// The middle case needs Order to be set; with Order null, the ?. operator skips it.
            /// </summary>
            [JsonIgnore]
            public string ProductAndPackTextColor
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    if ((SuppliedQty != null && SuppliedQty > 0) || !string.IsNullOrEmpty(InvoiceNumber))
                    {
                        sb.Append("#008080");
                    }
                    else if (Order?.ProductCount != null && Order.SuppliedCount != null && Order.SuppliedCount > 0 && Order.SuppliedCount < Order.ProductCount)
                    {
                        sb.Append("#F03030");
                    }
                    else
                    {
                        sb.Append("Black");
                    }

                    return sb.ToString();
                }
            }
            /// <summary>
            /// Quantity times PTR when both are positive, otherwise 0, so 12 at 8.5 gives 102. Only
            /// the Quantity setter raises a change for Amount, so a later change to PTR is not
            /// announced.
            /// </summary>
            [JsonIgnore]
            public double Amount
            {
                get
                {
                    double amount = 0;
                    if (Quantity > 0)
                    {
                        if (PTR.GetValueOrDefault() > 0)
                        {
                            amount = Quantity * PTR.GetValueOrDefault();
                        }
                    }
                    return amount;
                }
            }
            /// <summary>
            /// Back-reference to the header, kept out of JSON; ProductAndPackTextColor reads its
            /// counts.
            /// </summary>
            [JsonIgnore]
            public Order Order { get; set; }
            /// <summary>
            /// Shallow copy: ImageUrls refers to the same list object in both items. Quantity is
            /// assigned before FreeQuantity, so the scheme run it triggers sees no scheme and gives
            /// 0, and the copied FreeQuantity then overwrites that. ApplicableScheme, MinQuantity
            /// and Order are not copied, so the clone computes no free goods on its next quantity
            /// change until ApplicableScheme is set again.
            /// </summary>
            public OrderItem Clone()
            {
                return new OrderItem
                {
                    Id = Id,
                    Ref = Ref,
                    OrderNumber = OrderNumber,
                    OrderDate = OrderDate,
                    ProductCode = ProductCode,
                    ProductName = ProductName,
                    ProductPack = ProductPack,
                    ImageUrls = ImageUrls,
                    Quantity = Quantity,
                    FreeQuantity = FreeQuantity,
                    BuyerId = BuyerId,
                    SupplierId = SupplierId,
                    SchemePercentage = SchemePercentage,
                    DiscountPercentage = DiscountPercentage,
                    DeliveryMode = DeliveryMode,
                    DeliveryOption = DeliveryOption,
                    UniqueId = UniqueId,
                    Remarks = Remarks,

                    IsHalfScheme = IsHalfScheme,
                    MRP = MRP,
                    PTR = PTR,
                    InvoiceNumber = InvoiceNumber,
                    SuppliedQty = SuppliedQty,
                    Buyer = Buyer,
                    Supplier = Supplier,
                    CreatedBy = CreatedBy,
                    IsDraft = IsDraft,
                    CreatedOn = CreatedOn,
                    Sync = Sync,
                    SyncOn = SyncOn,
                    TakenOn = TakenOn,

                };
            }

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        public class OrderSummary
        {
            public virtual DateTime? Date { get; set; }
            public virtual long? OrderCount { get; set; }
            public virtual long? TakenCount { get; set; }

            [JsonIgnore]
            public virtual long? PendingCount
            {
                // Orders not yet taken, so 12 orders with 9 taken give 3. If either count is null,
                // the result is 0.
                get
                {
                    if (OrderCount != null && TakenCount != null)
                    {
                        return OrderCount.Value - TakenCount.Value;
                    }
                    return 0;
                }
            }
        }
        public class TopStats
        {
            public virtual string Account { get; set; }
            public virtual long? OrderCount { get; set; }
            public virtual long? ItemCount { get; set; }
            public virtual long? SearchCount { get; set; }
            public virtual long? Threshold { get; set; }
            public virtual DateTime? LastReceivedOn { get; set; }
        }
        public class ZenvoVoOrderItem
        {
            public long? Id { get; set; }
            public long? Ref { get; set; }
            public string OrderNumber { get; set; }
            public DateTime? OrderDate { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string ProductPack { get; set; }
            public double? Quantity { get; set; }
            public double? FreeQuantity { get; set; }
            public double? DiscountPercentage { get; set; }
            public string DeliveryMode { get; set; }
            public Guid? UniqueId { get; set; }
            public string Remarks { get; set; }
            public double? MRP { get; set; }
            public string InvoiceNumber { get; set; }
            public DateTime? InvoiceDate { get; set; }
            public double? SuppliedQty { get; set; }
            public ZenvoVoOrder Order { get; set; }
            [JsonIgnore]
            public string ProductAndPack
            {
                // Name and pack joined by ", " without trimming, unlike the Product and OrderItem
                // versions.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(ProductName))
                    {
                        sb.Append(ProductName);
                    }
                    if (!string.IsNullOrEmpty(ProductPack))
                    {
                        sb.Append(", ");
                        sb.Append(ProductPack);
                    }
                    return sb.ToString();
                }
            }
        }
        /// <summary>
        /// One order payload carrying customer, seller and shop details side by side, together with
        /// its lines and attached images.
        /// </summary>
        public class ZenvoVoOrder
        {
            public string OrderNumber { get; set; }
            public DateTime OrderDate { get; set; }
            public string CustId { get; set; }
            public string FamilyMemberId { get; set; }
            public string CustomerName { get; set; }
            public string DoctorName { get; set; }
            public string City { get; set; }
            public long? CityId { get; set; }
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string Address3 { get; set; }
            public string PAN { get; set; }
            public string GSTIN { get; set; }
            public string Email { get; set; }
            public string Mobile { get; set; }
            public string Phone { get; set; }
            public DateTime? DOB { get; set; }
            public string Age { get; set; }
            public double? Longitude { get; set; }
            public double? Latitude { get; set; }
            public bool? IsSeen { get; set; }
            public string SellerId { get; set; }
            public string Seller { get; set; }
            public string SellerAddress1 { get; set; }
            public string SellerAddress2 { get; set; }
            public string SellerAddress3 { get; set; }
            public string SellerCity { get; set; }
            public string SellerPAN { get; set; }
            public string SellerGSTIN { get; set; }
            public string SellerEmail { get; set; }
            public string SellerMobile { get; set; }
            public string SellerPhone { get; set; }
            public string ShopId { get; set; }
            public string Shop { get; set; }
            public string ShopAddress1 { get; set; }
            public string ShopAddress2 { get; set; }
            public string ShopAddress3 { get; set; }
            public string ShopMobile { get; set; }
            public string ShopPhone { get; set; }
            public string ShopEmail { get; set; }
            public string ShopCity { get; set; }
            public string ShopPAN { get; set; }
            public string ShopGSTIN { get; set; }
            public string DeliveryMode { get; set; }
            public string Status { get; set; }
            public string Source { get; set; }
            public string CreatedBy { get; set; }
            public bool? IsVerify { get; set; }
            public long? ProductCount { get; set; }
            public long? SuppliedCount { get; set; }
            public long? ImageCount { get; set; }
            public double? Amount { get; set; }
            public DateTime? ReceivedOn { get; set; }
            public DateTime? TakenOn { get; set; }
            public string Remarks { get; set; }
            public Guid? UniqueId { get; set; }
            public List<ZenvoVoOrderItem> OrderItems { get; set; }
            public List<ZenvoVoOrderImage> OrderImages { get; set; }
        }
        /// <summary>
        /// OrderImage travels in JSON as base64 text, which Json.NET converts to and from the byte
        /// array.
        /// </summary>
        public class ZenvoVoOrderImage
        {
            public long? Id { get; set; }
            public byte[] OrderImage { get; set; }
            public string DocumentName { get; set; }
            public string DocumentTitle { get; set; }
            public long? EntityId { get; set; }
            public string EntityType { get; set; }
            public string Url { get; set; }
        }
        public class Invoice
        {
            public string SupplierId { get; set; }
            public string Supplier { get; set; }
            public string BuyerId { get; set; }
            public string Buyer { get; set; }
            public string BillNumber { get; set; }
            public DateTime BillDate { get; set; }
            public double NetInvoiceAmount { get; set; }
            public DateTime? ReceivedOn { get; set; }
            public long? ProductCount { get; set; }
            [JsonIgnore]
            public string Companion
            {
                // Picks the name and the id with separate tests. For a "Retailer", the result is
                // Supplier with SupplierId; for any other non-null kind, it is Buyer with BuyerId,
                // for example "B (7)". An empty id leaves only the name.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    var companion = Supplier;
                    if (CRMApp.User.UserKind != null && !CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        companion = Buyer;
                    }

                    sb.Append(companion);
                    var companionId = BuyerId;
                    if (CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        companionId = SupplierId;
                    }
                    if (!string.IsNullOrEmpty(companionId))
                    {
                        sb.Append(" (");
                        sb.Append(companionId);
                        sb.Append(")");
                    }
                    return sb.ToString();
                }
            }
        }
        public class InvoiceItem
        {
            public string SupplierId { get; set; }
            public string Supplier { get; set; }
            public string Buyer { get; set; }
            public string BillNumber { get; set; }
            public DateTime? BillDate { get; set; }
            public string ChallanNumber { get; set; }
            public DateTime? ChallanDate { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public string ProductPack { get; set; }
            public string Batch { get; set; }
            public DateTime? Expiry { get; set; }
            public double? Quantity { get; set; }
            public double? FreeQuantity { get; set; }
            public double? MRP { get; set; }
            public double? Rate { get; set; }
            public double? Amount { get; set; }
            public double? Discount { get; set; }
            public double? DiscountAmount { get; set; }
            public double? AddlDiscount { get; set; }
            public double? AddlDiscountAmount { get; set; }
            public double? AddlScheme { get; set; }
            public double? AddlSchemeAmount { get; set; }
            public double? NetInvoiceAmount { get; set; }
            public DateTime? ReceivedOn { get; set; }
            public List<string> ImageUrls { get; set; }
            [JsonIgnore]
            public string ThumbImage
            {
                get
                {
                    if (ImageUrls != null && ImageUrls.Count > 0)
                    {
                        var imageUrl = ImageUrls.FirstOrDefault();

                        if (imageUrl.Contains("?"))
                        {
                            return string.Format("{0}&w=60&h=60", imageUrl);
                        }
                        return string.Format("{0}?w=60&h=60", imageUrl);
                    }

                    return "medicine2.png";
                }
            }

            [JsonIgnore]
            public string ProductAndPack
            {
                // ProductName is appended as it is, where Append(null) adds nothing, and the pack
                // follows after ", " only when present.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ProductName);
                    if (!string.IsNullOrEmpty(ProductPack))
                    {
                        sb.Append(", ");
                        sb.Append(ProductPack);
                    }
                    return sb.ToString();
                }
            }
        }
        public class Document
        {
            public long? Id { get; set; }
            public byte[] ImageBinary { get; set; }
            public string DocumentName { get; set; }
            public string DocumentTitle { get; set; }
            public long? EntityId { get; set; }
            public string EntityType { get; set; }
            public string Url { get; set; }
        }
        public class GeoLocation
        {
            public DateTime? Time { get; set; }
            public string Marker { get; set; }
            public double? Longitude { get; set; }
            public double? Latitude { get; set; }
            public int? ChargePercent { get; set; }
            public int? SignalStrength { get; set; }
            public string TrackingType { get; set; }
            public long? TrackerId { get; set; }
        }
        public class BankHoliday
        {
            public DateTime? Date { get; set; }
            public string Remarks { get; set; }
        }
        /// <summary>
        /// A named discount profile whose Items each pair a Discount with a number of Days.
        /// </summary>
        public class DiscountProfiles
        {
            public long? Id { get; set; }
            public string Name { get; set; }
            public string Remarks { get; set; }

            public List<DiscountProfileItems> Items { get; set; }
        }
        public class DiscountProfileItems
        {
            public long? Id { get; set; }
            public long? DiscountProfileId { get; set; }
            public double? Discount { get; set; }
            public long? Days { get; set; }
            public string Remarks { get; set; }
        }
        /// <summary>
        /// TransationId uses the same spelling as ResponseModel. IsChecked is serialized, unlike
        /// Outstanding.Selected, which is JsonIgnore.
        /// </summary>
        public class PaymentLinks
        {
            public string SupplierId { get; set; }
            public string Supplier { get; set; }
            public string Buyer { get; set; }
            public string BuyerId { get; set; }
            public string BuyerCode { get; set; }
            public string BillNumber { get; set; }
            public string Status { get; set; }
            public string BankRefNumber { get; set; }
            public string TransationId { get; set; }
            public string Url { get; set; }
            public DateTime? Date { get; set; }
            public double? Amount { get; set; }
            public double? ReceivedAmount { get; set; }
            public double? PendingAmount { get; set; }
            public double? CummTotal { get; set; }
            public double? DiscountPerc { get; set; }

            public Guid? UniqueId { get; set; }
            public DateTime? CreatedOn { get; set; }
            public bool? IsChecked { get; set; }
        }
        public class BankPayment
        {
            public string UserId { get; set; }
            public string Reason { get; set; }
            public string Status { get; set; }
            public long? Id { get; set; }
            public double? AuthAmount { get; set; }
            public DateTime? PaymentDate { get; set; }
            public DateTime? ValueDate { get; set; }
            public DateTime? UploadDate { get; set; }
            public double? PaymentAmount { get; set; }
            public double? RejectedAmount { get; set; }
            public double? Amount { get; set; }
            public DateTime? Date { get; set; }
            public string Supplier { get; set; }
            public string Buyer { get; set; }
            public string PayerId { get; set; }
            public string PayeeId { get; set; }
            public string BuyerId { get; set; }
            public string InboundStatus { get; set; }
            public string OutboundStatus { get; set; }
            public string Source { get; set; }
            public string TransactionId { get; set; }
            public string BankRefNumber { get; set; }
            public string UnmappedStatus { get; set; }
            public string PaymentDetails { get; set; }
            public Guid? UniqueId { get; set; }
            public string AgainstOf { get; set; }
            public int? ModeOfPayment { get; set; }
            public string Bank { get; set; }
            public string ChequeNumber { get; set; }
            public string Remarks { get; set; }
        }
        public class BankPaymentItems
        {
            public string DocumentNumber { get; set; }
            public DateTime? DocumentDate { get; set; }
            public double? DocumentAmount { get; set; }
            public double? PaymentAmount { get; set; }
            public DateTime? PaymentDate { get; set; }
        }
        public class BankAccount
        {
            public long? Id { get; set; }
            public string AccountNumber { get; set; }
            public string Bank { get; set; }
        }
        public class PaymentAccount
        {
            public long? Id { get; set; }
            public string Type { get; set; }
            public string UserId { get; set; }
            public DateTime? Date { get; set; }
            public long? Sequence { get; set; }
            public string Bank { get; set; }
            public string CheckSum { get; set; }
            public string MsgId { get; set; }
            public string CustomerName { get; set; }
            public string CustomerMobile { get; set; }
            public string CustomerEmailId { get; set; }
            public string AccountNumber { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? ExpiryDate { get; set; }
            public double? Amount { get; set; }
            public double? DebitAmount { get; set; }
            public double? MaxAmount { get; set; }
            public string DebitFrequency { get; set; }
            public string IFSCCode { get; set; }
            public string ShortCode { get; set; }
            public string SequenceType { get; set; }
            public string MerchantCategoryCode { get; set; }
            public string AccountType { get; set; }
            public string ModeOfValidate { get; set; }
            public string UtilCode { get; set; }
            public string CallbackResponse { get; set; }
            public string BankStatus { get; set; }
            public string RefID { get; set; }
            public string UMRN { get; set; }
            public string PaymentMode { get; set; }
            public string PaymentType { get; set; }
            public string Status { get; set; }
            public string Remarks { get; set; }
            public bool? IsAgreedTerms { get; set; }
            public string BankPassword { get; set; }
        }
        public class PaymentResponse
        {
            public virtual string PaymentOption { get; set; }
            public virtual string PaymentProvider { get; set; }
            public virtual string ShortCode { get; set; }
            public virtual string UtilCode { get; set; }
            public virtual string MerchantCategoryCode { get; set; }
            public virtual string SALT { get; set; }
            public virtual string MERCHANTKEY { get; set; }
            public virtual string CheckSumToken { get; set; }
            public virtual string BaseUrl { get; set; }
            public virtual string Url { get; set; }
            public virtual string AccountNumber { get; set; }
            public virtual string IFSCCode { get; set; }
            public virtual string Status { get; set; }
            public virtual string Message { get; set; }
        }
        public class Payment
        {
            public virtual DateTime? Date { get; set; }
            public virtual Guid? TranUniqueId { get; set; }
            public virtual string RequestId { get; set; }
            public virtual string AccountNumber { get; set; }
            public virtual string CreditAccountNumber { get; set; }
            public virtual string IFSCCode { get; set; }
            public virtual string PayerName { get; set; }
            public virtual string PayeeName { get; set; }
            public virtual double? Amount { get; set; }
            public virtual string TranType { get; set; }
            public virtual string OTP { get; set; }
            public virtual string Currency { get; set; }
            public virtual string TranResponse { get; set; }
            public virtual string TranMessage { get; set; }
            public virtual string TranStatus { get; set; }
            public virtual string CallbackResponse { get; set; }
            public virtual string CallbackMessage { get; set; }
            public virtual string TranNumber { get; set; }
            public virtual string Status { get; set; }
            public virtual string PaymentUniqueId { get; set; }
            public virtual string Remarks { get; set; }
            public string UTRNumber
            {
                // TranNumber for "IMPS" transfers only, matched in any letter case; any other
                // TranType, or a null one, gives an empty string. Without JsonIgnore, this is
                // written when a Payment is serialized, and since it has no setter, Json.NET skips
                // it when reading.
                get
                {
                    var returnValue = string.Empty;
                    if (TranType != null && TranType.Equals("IMPS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnValue = TranNumber;
                    }
                    return returnValue;
                }
            }

        }
        public class BankResponse
        {
            public string AGGRID { get; set; }
            public string CORPID { get; set; }
            public string USERID { get; set; }
            public string URN { get; set; }
            public string Response { get; set; }
            public string Message { get; set; }
            public string ReqId { get; set; }
            public string Status { get; set; }
            public double? EffectiveBal { get; set; }
            public string Currency { get; set; }
            public DateTime? Date { get; set; }
            public string JsonResponse { get; set; }
        }
        /// <summary>
        /// Holds the fields for several bank exchanges in one class, so fields that a given JSON
        /// message does not carry stay null after deserialization.
        /// </summary>
        public class UserRegistration
        {
            public string CorpId { get; set; }
            public string UserId { get; set; }
            public string AliasId { get; set; }
            public string Bank { get; set; }
            public string Name { get; set; }
            public string City { get; set; }
            public string AccountNumber { get; set; }
            public string Password { get; set; }
            public string NewPassword { get; set; }
            public string Username { get; set; }
            public string OTP { get; set; }

            // Payment Transaction
            public string PayeeName { get; set; }
            public string CreditAccountNumber { get; set; }
            public string TranType { get; set; }
            public string IFSCCode { get; set; }
            public string VPA { get; set; }
            public double? PayAmount { get; set; }
            public string Response { get; set; }
            public string Message { get; set; }
            public string PaymentRef { get; set; }

            public string TranStatus { get; set; }
            public string Status { get; set; }
            public string RegResponse { get; set; }
            public string DeRegResponse { get; set; }
            public string CallbackResponse { get; set; }

            public bool? IsRegistered { get; set; }
            public Guid? UniqueId { get; set; }

            public Guid? TranUniqueId { get; set; }
            public DateTime? FromDate { get; set; }
            public DateTime? ToDate { get; set; }
            public double? Balance { get; set; }
            public string Currency { get; set; }
            public DateTime? Date { get; set; }
            public string RequestId { get; set; }
            public List<ICICIAccountStatementSub> Records { get; set; }
            public List<Payment> Payments { get; set; }
        }
        public class ICICIAccountStatementSub
        {
            public DateTime? ValueDate { get; set; }
            public double? Amount { get; set; }
            public string ChequeNo { get; set; }
            public DateTime? TxnDate { get; set; }
            public string Remarks { get; set; }
            public string TransactionId { get; set; }
            public string Type { get; set; }
            public double? Balance { get; set; }
        }

        /// <summary>
        /// Workspace display switches as nullable booleans, so null means the server sent no value
        /// and whoever reads it has to choose a default.
        /// </summary>
        public class Settings
        {
            public string SalesmanPartyListToShow { get; set; }
            public bool? ShowUnassignedCustomers { get; set; }
            public bool? ShowStocktoCustomers { get; set; }
            public bool? ShowStocktoSalesman { get; set; }
            public bool? DoNotShowSchemetoCustomers { get; set; }
            public bool? ShowHalfSchemetoCustomers { get; set; }
            public bool? EnableSchemeEdit { get; set; }
            public bool? EnableSchemePEdit { get; set; }
            public bool? DoNotShowSchemetoSalesmen { get; set; }
            public bool? ShowHalfSchemetoSalesmen { get; set; }
            public bool? DoNotShowOutstandingtoCustomers { get; set; }
            public bool? DoNotShowPricetoCustomers { get; set; }
            public bool? DoNotShowOutstandingtoSalesmen { get; set; }
            public bool? DoNotShowPricetoSalesmen { get; set; }
            public bool? SalesmanOrdersGPSMandatory { get; set; }
            public string Workspace { get; set; }
            public long? WorkspaceId { get; set; }
        }
        public class PaymentConfig
        {
            public long Id { get; set; }
            public virtual string Type { get; set; }
            public virtual string PaymentOption { get; set; }
            public virtual string PaymentProvider { get; set; }
            public virtual string ServiceProvider { get; set; }
            public virtual string ShortCode { get; set; }
            public virtual string UtilCode { get; set; }
            public virtual string MerchantCategoryCode { get; set; }
            public virtual string SALT { get; set; }
            public virtual string MerchantId { get; set; }
            public virtual string MERCHANTKEY { get; set; }
            public virtual string CheckSumToken { get; set; }
            public virtual string BaseUrl { get; set; }
            public virtual bool? Default { get; set; }
            public virtual bool? Active { get; set; }
            public virtual long? ProviderId { get; set; }
            public virtual long? ParentId { get; set; }
            public virtual string Remarks { get; set; }
            public virtual string IFSCCode { get; set; }
            public virtual string AccountNumber { get; set; }
            public virtual long? WorkspaceId { get; set; }
            public virtual string CORPID { get; set; }
            public virtual string USERID { get; set; }
            public virtual string ALIASID { get; set; }
            public virtual string Password { get; set; }
        }
        /// <summary>
        /// Implements INotifyPropertyChanged, but none of its auto-properties call
        /// OnPropertyChanged, so views are notified only when code calls it explicitly.
        /// </summary>
        public class PaymentOption : INotifyPropertyChanged
        {
            public DateTime ValueDate { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string Pg { get; set; }
            public string ServiceProvider { get; set; }
            public string BankCode { get; set; }
            public double GrossToPay { get; set; }
            public double DiscountAmount { get; set; }
            public double ConveniencePercentage { get; set; }
            public double ConvenienceAmount { get; set; }
            /// <summary>
            /// NetToPay is stored as given, not computed from GrossToPay, DiscountAmount and
            /// ConvenienceAmount, so whoever fills the option has to keep these values consistent.
            /// </summary>
            public double NetToPay { get; set; }
            public bool AskPassword { get; set; }
            public string Password { get; set; }

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        public class Promotion
        {
            public string Url { get; set; }
            public string ImageUrl { get; set; }
        }
        /// <summary>
        /// A dashboard widget that can nest: Items holds child widgets of the same type, so one
        /// response can describe sections containing products, categories or promotions.
        /// </summary>
        public class ZenvoVoDashboard
        {
            #region Containers
            public string Title { get; set; }
            public string ShortDescription { get; set; }
            public string Description { get; set; }
            public string WidgetType { get; set; }
            public string ContentType { get; set; }
            public long? ContentId { get; set; }
            public string ImageUrl { get; set; }
            public double? MRP { get; set; }
            public double? Price { get; set; }

            public List<ZenvoVoDashboard> Items { get; set; }
            #endregion

            #region Computed members
            [JsonIgnore]
            public Widget Type
            {
                // Parses WidgetType into Widget by name, case-sensitively, and falls back to
                // Product for null, empty or unknown text. Enum.TryParse also accepts numeric
                // text, so "1" yields Category.
                get
                {
                    if (Enum.TryParse<Widget>(WidgetType, out Widget type))
                    {
                        return type;
                    }
                    return Widget.Product;
                }
            }
            [JsonIgnore]
            public string MRPText
            {
                // With a positive MRP, writes "MRP" and the currency entity, then either a
                // struck-through MRP with the percent off, or the plain MRP. MRP 200 with Price
                // 150 gives "<s>200.00</s>" followed by a font tag holding "25% off". A null or
                // non-positive MRP gives an empty string.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (MRP != null)
                    {
                        if (MRP.Value > 0)
                        {
                            sb.Append("MRP ");
                            sb.Append("&#x20B9;");
                            if (Price != null)
                            {
                                if (Price.Value > 0)
                                {
                                    // The discount is 100 - Price*100/MRP. Only a discount above
                                    // half a percent strikes the MRP through, so MRP 200 with
                                    // Price 199.5 (0.25%) shows the plain MRP, and a Price above
                                    // MRP gives a negative value and the plain MRP as well.
                                    if (((100 - (Price.Value * 100) / MRP.Value)) > 0.5)
                                    {
                                        sb.Append("<s>");
                                        sb.Append(string.Format("{0:0.00}", MRP.Value));
                                        sb.Append("</s>");
                                        sb.Append("  ");
                                        sb.Append("<font color='Blue'>");
                                        // The "{0:0}" format rounds to a whole percent, so 24.6
                                        // shows as "25% off".
                                        sb.Append(string.Format("{0:0}% off", (100 - (Price.Value * 100) / MRP.Value)));
                                        sb.Append("</font>");
                                        return sb.ToString();
                                    }
                                }
                            }
                            sb.Append(string.Format("{0:0.00}", MRP.Value));
                        }
                    }

                    return sb.ToString();
                }
            }
            [JsonIgnore]
            public string PriceText
            {
                // The currency entity followed by Price to two decimals, so 150 gives
                // "&#x20B9;150.00"; a null or non-positive price gives an empty string.
                get
                {
                    StringBuilder sb = new StringBuilder();
                    if (Price != null)
                    {
                        if (Price.Value > 0)
                        {
                            sb.Append("&#x20B9;");
                            sb.Append(string.Format("{0:0.00}", Price.Value));
                        }
                    }
                    return sb.ToString();
                }
            }
            #endregion
        }
        /// <summary>
        /// Product is the first member, with value 0, and is the fallback used in
        /// ZenvoVoDashboard.Type. Reordering the members changes which name numeric WidgetType text
        /// maps to.
        /// </summary>
        public enum Widget
        {
            Product, Category, Promotion
        }
    }
}
