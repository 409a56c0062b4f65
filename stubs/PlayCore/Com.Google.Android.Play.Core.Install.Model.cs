// Stand-in for Play Core's Install.Model: the update types and availabilities, with Play Core's values.
namespace Com.Google.Android.Play.Core.Install.Model
{
    public static class AppUpdateType
    {
        public const int Flexible = 0;
        public const int Immediate = 1;
    }

    public static class UpdateAvailability
    {
        public const int Unknown = 0;
        public const int UpdateNotAvailable = 1;
        public const int UpdateAvailable = 2;
    }
}
