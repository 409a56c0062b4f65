// Stand-in for Plugin.Badge: the count shown on the app's icon, which the app clears.
using Plugin.Badge.Abstractions;

namespace Plugin.Badge.Abstractions
{
    public interface IBadge
    {
        void ClearBadge();
    }
}

namespace Plugin.Badge
{
    public static class CrossBadge
    {
        public static IBadge Current { get; } = new BadgeImplementation();
    }

    public class BadgeImplementation : IBadge
    {
        /// <summary>The number on the app's icon; the phone sets it as notifications arrive.</summary>
        public int Count { get; set; }

        public void ClearBadge()
        {
            Count = 0;
        }
    }
}
