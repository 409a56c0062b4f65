/*
 * Converts data field by field, in both directions, between geolocator Position readings, the
 * CRM.Helpers.Models types and the entity types GeoLocation, Order, User, Product and Companion.
 * Conversions from a Position shift the reading's time and stamp it with the battery charge and
 * signal strength current at the moment of conversion. On the entity side image URL lists are
 * stored as one '|'-joined string, and the model side splits that string back into a List. The
 * User, Product and Companion entity builders overwrite an entity passed as their second argument
 * instead of creating one, so a caller can refresh an entity it already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CRM.CrossDevice;
using CRM.Repositories;
using Plugin.Geolocator.Abstractions;

namespace CRM.Extensions
{
    using Models = CRM.Helpers.Models;

    public static class UtilExtentions
    {
        /// <summary>
        /// Builds an entity from a GPS fix. The time is the fix's DateTimeOffset.DateTime, its
        /// clock time with the offset dropped, plus a fixed 5 h 30 min, so a 06:00 timestamp is
        /// stored as 11:30. Battery charge and CRMApp.SignalStrength are read when this runs, not
        /// when the fix was taken. Marker is always "Roaming" and Sync starts false.
        /// </summary>
        public static GeoLocation ToGeolocationEntity(this Position position)
        {
			var TimeStamp = position.Timestamp;
            return new GeoLocation
            {
                Time = TimeStamp.DateTime.AddHours(5).AddMinutes(30),
                Marker = "Roaming",
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                ChargePercent = CrossBattery.Current.RemainingChargePercent,
                SignalStrength = CRMApp.SignalStrength,
                Sync = false
            };
        }

        /// <summary>
        /// Same mapping as the Position-to-entity overload, including the fixed 5 h 30 min shift
        /// and the live battery and signal reads, but it produces the model type and sets no Sync
        /// flag.
        /// </summary>
        public static Models.GeoLocation ToGeolocationModel(this Position position)
        {
			var TimeStamp = position.Timestamp;
            return new Models.GeoLocation
            {
                Time = TimeStamp.DateTime.AddHours(5).AddMinutes(30),
                Marker = "Roaming",
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                ChargePercent = CrossBattery.Current.RemainingChargePercent,
                SignalStrength = CRMApp.SignalStrength,
            };
        }

        /// <summary>
        /// Copies the model's time unchanged, so a model already built from a Position does not get
        /// the 5 h 30 min shift twice; Sync is set to false.
        /// </summary>
        public static GeoLocation ToGeolocationEntity(this Models.GeoLocation model)
        {
            return new GeoLocation
            {
                Time = model.Time,
                Marker = model.Marker,
                Latitude = model.Latitude,
                Longitude = model.Longitude,
                ChargePercent = model.ChargePercent,
                SignalStrength = model.SignalStrength,
                Sync = false
            };
        }

        /// <summary>
        /// Reverse of the model-to-entity copy; the entity's Sync flag is not carried over.
        /// </summary>
        public static Models.GeoLocation ToGeolocationModel(this GeoLocation entity)
        {
            return new Models.GeoLocation
            {
                Time = entity.Time,
                Marker = entity.Marker,
                Latitude = entity.Latitude,
                Longitude = entity.Longitude,
                ChargePercent = entity.ChargePercent,
                SignalStrength = entity.SignalStrength
            };
        }
        /// <summary>
        /// Maps an order line model to its entity. A null model Id becomes 0 through
        /// GetValueOrDefault. ImageUrls is joined with '|', so ["a.png", "b.png"] becomes
        /// "a.png|b.png", while a null or empty list is stored as null. Sync and SyncOn are copied
        /// from the model rather than reset.
        /// </summary>
        public static Order ToOrderEntity(this Models.OrderItem model)
        {
            var entity = new Order
            {
                Id = model.Id.GetValueOrDefault(),
                Ref = model.Ref,
                OrderNumber = model.OrderNumber,
                OrderDate = model.OrderDate,
                SupplierId = model.SupplierId,
                Supplier = model.Supplier,
                BuyerId = model.BuyerId,
                Buyer = model.Buyer,

                ProductCode = model.ProductCode,
                ProductName = model.ProductName,
                ProductPack = model.ProductPack,
                ApplicableScheme = model.ApplicableScheme,
                MinQuantity = model.MinQuantity,
                ImageUrls = model.ImageUrls != null && model.ImageUrls.Count > 0 ? string.Join("|", model.ImageUrls) : null,
                Quantity = model.Quantity,
                FreeQuantity = model.FreeQuantity,
                SchemePercentage = model.SchemePercentage,
                DiscountPercentage = model.DiscountPercentage,
                IsHalfScheme = model.IsHalfScheme,
                PTR = model.PTR,
                MRP = model.MRP,
                DeliveryMode = model.DeliveryMode,
                DeliveryOption = model.DeliveryOption,
                UniqueId = model.UniqueId,
                Remarks = model.Remarks,
                IsDraft = model.IsDraft,
                CreatedOn = model.CreatedOn,
                Sync = model.Sync,
                SyncOn = model.SyncOn,
                TakenOn = model.TakenOn
            };
            return entity;
        }

        /// <summary>
        /// Inverse of ToOrderEntity. The '|'-joined ImageUrls string is split back into a list, so
        /// "a.png|b.png" yields two entries. A null string gives a null list, which means an empty
        /// list sent through ToOrderEntity comes back as null, not empty. A null entity Quantity
        /// becomes 0.
        /// </summary>
        public static Models.OrderItem ToOrderModel(this Order entity)
        {
            var model = new Models.OrderItem
            {
                Id = entity.Id,
                Ref = entity.Ref,
                OrderNumber = entity.OrderNumber,
                OrderDate = entity.OrderDate,
                SupplierId = entity.SupplierId,
                Supplier = entity.Supplier,
                BuyerId = entity.BuyerId,
                Buyer = entity.Buyer,

                ProductCode = entity.ProductCode,
                ProductName = entity.ProductName,
                ProductPack = entity.ProductPack,
                ApplicableScheme = entity.ApplicableScheme,
                MinQuantity = entity.MinQuantity,
                ImageUrls = entity.ImageUrls != null ? new List<string>(entity.ImageUrls.Split("|")) : null,

                Quantity = entity.Quantity.GetValueOrDefault(),
                FreeQuantity = entity.FreeQuantity,
                SchemePercentage = entity.SchemePercentage,
                DiscountPercentage = entity.DiscountPercentage,
                IsHalfScheme = entity.IsHalfScheme,
                PTR = entity.PTR,
                MRP = entity.MRP,
                DeliveryMode = entity.DeliveryMode,
                DeliveryOption = entity.DeliveryOption,
                UniqueId = entity.UniqueId,
                Remarks = entity.Remarks,
                IsDraft = entity.IsDraft,
                CreatedOn = entity.CreatedOn,
                Sync = entity.Sync,
                SyncOn = entity.SyncOn,
                TakenOn = entity.TakenOn
            };
            return model;
        }

        /// <summary>
        /// Fills user, or a new User when none is passed, from the model. The Id is written only
        /// for a model Id above zero, so refreshing an existing user with a model whose Id is null
        /// or 0 keeps the user's own Id. Every other listed field is overwritten, nulls included.
        /// </summary>
        public static User ToUserEntity(this Models.User model, User user = null)
        {
            if (user == null) user = new User();
            if (model.Id.HasValue && model.Id > 0) user.Id = (long)model.Id;

            user.Workspace = model.Workspace;
            user.Username = model.Username;
            user.Name = model.Name;
            user.Address1 = model.Address1;
            user.Address2 = model.Address2;
            user.Address3 = model.Address3;
            user.City = model.City;
            user.CityId = model.CityId;
            user.StateId = model.StateId;
            user.Mobile = model.Mobile;
            user.Phone = model.Phone;
            user.Email = model.Email;
            user.GSTIN = model.GSTIN;
            user.PAN = model.PAN;
            user.Dlno1 = model.Dlno1;
            user.Dlno2 = model.Dlno2;
            user.Dlno3 = model.Dlno3;
            user.Dlno4 = model.Dlno4;
            user.Bank = model.Bank;
            user.AccountNumber = model.AccountNumber;
            user.IFSCCode = model.IFSCCode;
            user.VPA = model.VPA;
            user.CorpId = model.CorpId;
            user.UserId = model.UserId;
            user.Latitude = model.Latitude;
            user.Longitude = model.Longitude;
            user.ChangePasswordOnLogon = model.ChangePasswordOnLogon;
            user.IsApproved = model.IsApproved;
            user.ShowClosing = model.ShowClosing;
            user.ShowStock = model.ShowStock;
            user.EnableSchemeEdit = model.EnableSchemeEdit;
            user.EnableSchemePEdit = model.EnableSchemePEdit;
            user.ShowHalfScheme = model.ShowHalfScheme;
            user.DoNotShowScheme = model.DoNotShowScheme;
            user.DoNotShowOutstanding = model.DoNotShowOutstanding;
            user.DoNotShowPrice = model.DoNotShowPrice;
            return user;
        }

        /// <summary>
        /// Copies the entity's profile fields and permission flags into a new model; Id is not
        /// among the copied fields, so the model's Id keeps its default.
        /// </summary>
        public static Models.User ToUserModel(this User entity)
        {
            var model = new Models.User
            {
                Workspace = entity.Workspace,
                Username = entity.Username,
                Name = entity.Name,
                Address1 = entity.Address1,
                Address2 = entity.Address2,
                Address3 = entity.Address3,
                City = entity.City,
                CityId = entity.CityId,
                StateId = entity.StateId,
                Mobile = entity.Mobile,
                Phone = entity.Phone,
                Email = entity.Email,
                GSTIN = entity.GSTIN,
                PAN = entity.PAN,
                Dlno1 = entity.Dlno1,
                Dlno2 = entity.Dlno2,
                Dlno3 = entity.Dlno3,
                Dlno4 = entity.Dlno4,
                Bank = entity.Bank,
                AccountNumber = entity.AccountNumber,
                IFSCCode = entity.IFSCCode,
                VPA = entity.VPA,
                CorpId = entity.CorpId,
                UserId = entity.UserId,
                Latitude = entity.Latitude,
                Longitude = entity.Longitude,
                ChangePasswordOnLogon = entity.ChangePasswordOnLogon,
                IsApproved = entity.IsApproved,
                ShowClosing = entity.ShowClosing,
                ShowStock = entity.ShowStock,
                EnableSchemeEdit = entity.EnableSchemeEdit,
                EnableSchemePEdit = entity.EnableSchemePEdit,
                ShowHalfScheme = entity.ShowHalfScheme,
                DoNotShowScheme = entity.DoNotShowScheme,
                DoNotShowOutstanding = entity.DoNotShowOutstanding,
                DoNotShowPrice = entity.DoNotShowPrice
            };

            return model;
        }

        /// <summary>
        /// Fills product, or a new Product, from the model. Every field except ImageUrls is
        /// overwritten, nulls included. ImageUrls is replaced only when the model has at least one
        /// URL, so updating an existing product with a null or empty list keeps its stored
        /// "x.png|y.png" string. ToOrderEntity differs here: it writes null in that case.
        /// </summary>
        public static Product ToProductEntity(this Models.Product model, Product product = null)
        {
            if (product == null) product = new Product();
            product.ProductCode = model.ProductCode;
            product.FavCode = model.FavCode;
            product.ProductName = model.ProductName;
            product.ProductPack = model.ProductPack;
            product.CompanyName = model.CompanyName;
            product.GenericName = model.GenericName;
            product.PTS = model.PTS;
            product.PTR = model.PTR;
            product.MRP = model.MRP;
            product.Closing = model.Closing;
            product.Price = model.Price;
            product.Schemes = model.Schemes;
            product.SchemeStartDate = model.SchemeStartDate;
            product.SchemeExpiryDate = model.SchemeExpiryDate;
            product.SchemeQuantity = model.SchemeQuantity;
            product.SchemeFreeQuantity = model.SchemeFreeQuantity;
            product.MinQuantity = model.MinQuantity;
            product.SchemePercentage = model.SchemePercentage;
            product.MinDiscount = model.MinDiscount;
            product.MaxDiscount = model.MaxDiscount;
            product.SchemeRemarks = model.SchemeRemarks;
            product.LastUpdated = model.LastUpdated;
            product.ClosingUpdated = model.ClosingUpdated;
            if (model.ImageUrls != null && model.ImageUrls.Count > 0) product.ImageUrls = string.Join("|", model.ImageUrls);

            return product;
        }

        /// <summary>
        /// Inverse of ToProductEntity: the '|'-joined ImageUrls string is split into a list, and a
        /// null string stays null.
        /// </summary>
        public static Models.Product ToProductModel(this Product entity)
        {
            var model = new Models.Product
            {
                ProductCode = entity.ProductCode,
                FavCode = entity.FavCode,
                ProductName = entity.ProductName,
                ProductPack = entity.ProductPack,
                CompanyName = entity.CompanyName,
                GenericName = entity.GenericName,
                PTS = entity.PTS,
                PTR = entity.PTR,
                MRP = entity.MRP,
                Closing = entity.Closing,
                Price = entity.Price,
                Schemes = entity.Schemes,
                SchemeStartDate = entity.SchemeStartDate,
                SchemeExpiryDate = entity.SchemeExpiryDate,
                SchemeQuantity = entity.SchemeQuantity,
                SchemeFreeQuantity = entity.SchemeFreeQuantity,
                MinQuantity = entity.MinQuantity,
                SchemePercentage = entity.SchemePercentage,
                MinDiscount = entity.MinDiscount,
                MaxDiscount = entity.MaxDiscount,
                SchemeRemarks = entity.SchemeRemarks,
                LastUpdated = entity.LastUpdated,
                ClosingUpdated = entity.ClosingUpdated,
                ImageUrls = entity.ImageUrls != null ? new List<string>(entity.ImageUrls.Split("|")) : null
            };
            return model;
        }

        /// <summary>
        /// Fills companion, or a new Companion, by overwriting each listed field with the model's
        /// value, nulls included. No key is compared first, so passing an existing companion
        /// together with a model for another record rewrites its CompanionId and UserId as well.
        /// </summary>
        public static Companion ToCompanionEntity(this Models.Companion model, Companion companion = null)
        {
            if (companion == null) companion = new Companion();
            companion.UserId = model.UserId;
            companion.CompanionId = model.CompanionId;
            companion.Code = model.Code;
            companion.CompanionCode = model.CompanionCode;
            companion.Name = model.Name;
            companion.Address1 = model.Address1;
            companion.Address2 = model.Address2;
            companion.Address3 = model.Address3;
            companion.City = model.City;
            companion.Area = model.Area;
            companion.Keyperson = model.Keyperson;
            companion.Cell = model.Cell;
            companion.Phone = model.Phone;
            companion.Email = model.Email;
            companion.GSTIN = model.GSTIN;
            companion.PAN = model.PAN;
            companion.AccountNumber = model.AccountNumber;
            companion.Bank = model.Bank;
            companion.IFSCCode = model.IFSCCode;
            companion.VPA = model.VPA;
            companion.SalesmanCode = model.SalesmanCode;
            companion.Receivable = model.Receivable;
            companion.LastUpdated = model.LastUpdated;
            companion.Latitude = model.Latitude;
            companion.Longitude = model.Longitude;
            companion.ShowClosing = model.ShowClosing;
            companion.EnableSchemeEdit = model.EnableSchemeEdit;
            companion.ShowHalfScheme = model.ShowHalfScheme;
            companion.DoNotShowScheme = model.DoNotShowScheme;
            companion.DoNotShowPrice = model.DoNotShowPrice;
            return (companion);
        }

        /// <summary>
        /// Field-for-field copy into a new model of exactly the fields that ToCompanionEntity
        /// writes.
        /// </summary>
        public static Models.Companion ToCompanionModel(this Companion entity)
        {
            var model = new CRM.Helpers.Models.Companion
            {
                UserId = entity.UserId,
                CompanionId = entity.CompanionId,
                Code = entity.Code,
                CompanionCode = entity.CompanionCode,
                Name = entity.Name,
                Address1 = entity.Address1,
                Address2 = entity.Address2,
                Address3 = entity.Address3,
                City = entity.City,
                Area = entity.Area,
                Keyperson = entity.Keyperson,
                Cell = entity.Cell,
                Phone = entity.Phone,
                Email = entity.Email,
                GSTIN = entity.GSTIN,
                PAN = entity.PAN,
                AccountNumber = entity.AccountNumber,
                Bank = entity.Bank,
                IFSCCode = entity.IFSCCode,
                VPA = entity.VPA,
                SalesmanCode = entity.SalesmanCode,
                Receivable = entity.Receivable,
                LastUpdated = entity.LastUpdated,
                Latitude = entity.Latitude,
                Longitude = entity.Longitude,
                ShowClosing = entity.ShowClosing,
                EnableSchemeEdit = entity.EnableSchemeEdit,
                ShowHalfScheme = entity.ShowHalfScheme,
                DoNotShowScheme = entity.DoNotShowScheme,
                DoNotShowPrice = entity.DoNotShowPrice
            };
            return model;
        }
    }
}
