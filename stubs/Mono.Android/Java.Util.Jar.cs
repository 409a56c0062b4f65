// Stand-in for Mono.Android's Java.Util.Jar.Attributes: the app imports it (using static); nothing of it is called.
namespace Java.Util.Jar
{
    public class Attributes : Java.Lang.Object { }
}
