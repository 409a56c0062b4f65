/*
 * Holds six delivery-stage names as string constants and nothing else; OutForDelivery's value is
 * hyphenated, unlike its identifier.
 */
using System;
using CRM.Helpers;
using CRM.Helpers.Models;
using SQLite;

namespace CRM.Services.Api
{
    public class DeliveryStage
    {
        public const string Shipped = "Shipped";
        public const string OutForDelivery = "Out-for-delivery";
        public const string Delivered = "Delivered";
        public const string Completed = "Completed";
        public const string Void = "Void";
        public const string Rejected = "Rejected";
    }
}
