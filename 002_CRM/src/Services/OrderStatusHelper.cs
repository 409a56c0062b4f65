namespace CRM.Services
{
    public static class OrderStatusHelper
    {
        /// <summary>
        /// The stage of a delivered sheet (Api.DeliveryStage.Delivered).
        /// </summary>
        public const string STATUS_DELIVERY = "Delivered";
    }
}
