/*
 * Order table in which each row records one product ordered from a supplier by a buyer. A row
 * holds quantities, scheme and discount terms, prices, delivery choices, remarks and flags for
 * draft, processing and sync state. Ref, IsDraft, IsProcessing, CreatedOn and Sync are indexed,
 * which suits filtering pending or unsynced rows.
 */
using System;
using SQLite;

namespace CRM.Repositories
{
    [Table("Orders")]
    public class Order : BaseEntity
    {
        [Indexed]
        public long? Ref { get; set; }
        public DateTime? OrderDate { get; set; }
        public string SupplierId { get; set; }
        public string Supplier { get; set; }
        public string BuyerId { get; set; }
        public string Buyer { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductPack { get; set; }
        public string ApplicableScheme { get; set; }
        public double? MinQuantity { get; set; }
        public double? Quantity { get; set; }
        public double? FreeQuantity { get; set; }
        public double? SchemePercentage { get; set; }
        public double? DiscountPercentage { get; set; }
        /// <summary>
        /// Nullable like the other scheme fields, so a missing value is distinct from false.
        /// </summary>
        public bool? IsHalfScheme { get; set; }

        public double? PTR { get; set; }
        public double? MRP { get; set; }
        // SECTION : Delivery 
        public string DeliveryMode { get; set; }
        public string DeliveryOption { get; set; }

        /// <summary>
        /// A nullable Guid separate from the auto-increment Id, so it can be null on rows where it
        /// was never set.
        /// </summary>
        public Guid? UniqueId { get; set; }

        public string Remarks { get; set; }

        [Indexed]
        public bool? IsDraft { get; set; }
        [Indexed]
        public bool? IsProcessing { get; set; }
        [Indexed]
        public DateTime? CreatedOn { get; set; }
        [Indexed]
        public bool? Sync { get; set; }
        public DateTime? SyncOn { get; set; }
        public DateTime? TakenOn { get; set; }
        /// <summary>
        /// All image URLs are held in one string column rather than a related table.
        /// </summary>
        public string ImageUrls { get; set; }

        public string OrderNumber { get; set; }
    }
}
