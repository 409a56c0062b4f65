// Stand-in for Mono.Android's Android.Resource: the framework's attribute ids the app names.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int AlertDialogIcon = 16843605;
        }
    }
}
