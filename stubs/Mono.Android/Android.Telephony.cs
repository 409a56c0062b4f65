// Stand-in for Mono.Android's Android.Telephony: the signal-strength listener and what it is told.
namespace Android.Telephony
{
    public class PhoneStateListener : Java.Lang.Object
    {
        public PhoneStateListener() { }
        public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength) { }
    }

    public class SignalStrength : Java.Lang.Object
    {
        internal SignalStrength(bool isGsm, int gsmSignalStrength) { IsGsm = isGsm; GsmSignalStrength = gsmSignalStrength; }
        public virtual bool IsGsm { get; }
        /// <summary>0-31, or 99 when unknown.</summary>
        public virtual int GsmSignalStrength { get; }
    }
}
