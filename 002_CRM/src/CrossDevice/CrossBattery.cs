using Android.App;
using Android.Content;
using Android.OS;
using Application = Android.App.Application;

namespace CRM.CrossDevice
{
    public sealed class CrossBattery
    {
        public static CrossBattery Current { get; } = new CrossBattery();

        /// <summary>
        /// Asks BatteryManager for the charge in percent on every read.
        /// </summary>
        public int RemainingChargePercent =>
            ((BatteryManager)Application.Context.GetSystemService(Context.BatteryService)).GetIntProperty((int)BatteryProperty.Capacity);
    }
}
