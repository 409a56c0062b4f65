/*
 * Relays GSM signal strength changes to SignalStrengthChanged subscribers; readings from non-GSM
 * networks raise no event.
 */
using Android.Telephony;

namespace CRM.Droid.Services
{
    public class GsmSignalStrengthListener : PhoneStateListener
    {
        public delegate void SignalStrengthChangedDelegate(int strength);

        public event SignalStrengthChangedDelegate SignalStrengthChanged;

        public override void OnSignalStrengthsChanged(SignalStrength newSignalStrength)
        {
            // The raw GSM value from Android is passed on unchanged.
            if (newSignalStrength.IsGsm)
                SignalStrengthChanged?.Invoke(newSignalStrength.GsmSignalStrength);
        }
    }
}
