/*
 * Resolves the IDevice implementation through Xamarin.Forms' DependencyService on first request
 * and caches it.
 */
using CRM.Helpers.Abstraction;
using Xamarin.Forms;

namespace CRM.Helpers
{
    public static class Helper
    {
        /// <summary>
        /// Stays null until the first lookup succeeds, so a null lookup result is retried next
        /// call.
        /// </summary>
        private static IDevice _device;

        /// <summary>
        /// Device management
        /// </summary>
        public static IDevice GetDevice() => _device ?? (_device = DependencyService.Get<IDevice>());
    }
}
