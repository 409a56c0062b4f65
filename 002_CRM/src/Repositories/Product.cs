/*
 * Per-user product table holding codes, name, pack, company and generic names, several price
 * fields, closing and price values, and scheme terms with validity dates. It also stores scheme
 * quantities, discount bounds, update timestamps and image URLs. UserId, ProductCode, FavCode and
 * ProductName are indexed.
 */
using SQLite;
using System;

namespace CRM.Repositories
{
    [Table("Products")]
    public class Product : BaseEntity
    {
        [Indexed]
        public string UserId { get; set; }

        [Indexed]
        public string ProductCode { get; set; }
        [Indexed]
        public string FavCode { get; set; }
        [Indexed]
        public string ProductName { get; set; }
        public string ProductPack { get; set; }

        public string CompanyName { get; set; }
        public string GenericName { get; set; }


        public double? PTS { get; set; }
        public double? PTR { get; set; }
        public double? MRP { get; set; }

        public double? Closing { get; set; }
        public double? Price { get; set; }

        /// <summary>
        /// Schemes is a single free-form string, stored alongside the numeric scheme quantity and
        /// percentage columns.
        /// </summary>
        public string Schemes { get; set; }
        public DateTime? SchemeStartDate { get; set; }
        public DateTime? SchemeExpiryDate { get; set; }

        public double? SchemeQuantity { get; set; }
        public double? SchemeFreeQuantity { get; set; }

        public double? MinQuantity { get; set; }

        public double? SchemePercentage { get; set; }

        /// <summary>
        /// MinDiscount and MaxDiscount are independent nullable columns, so nothing here enforces
        /// that the minimum is no greater than the maximum.
        /// </summary>
        public double? MinDiscount { get; set; }
        public double? MaxDiscount { get; set; }
        public string SchemeRemarks { get; set; }

        public DateTime? LastUpdated { get; set; }
        public DateTime? ClosingUpdated { get; set; }

        /// <summary>
        /// This timestamp is kept apart from LastUpdated and ClosingUpdated, so each can change
        /// without the others.
        /// </summary>
        public DateTime? LastUpdatedLocal { get; set; }

        public string ImageUrls { get; set; }
    }
}
