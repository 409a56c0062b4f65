// Stand-in for Mono.Android's Android.Util.Log: the phone's log is this process's standard error.
namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            var line = $"E/{tag}: {msg}";
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
