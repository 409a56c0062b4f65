// The phone, run by hand: dotnet run --project stubs/Launcher -- [--server URL] [--data DIR] [deep link]
// It starts the app, prints the screen, then reads one command a line (see Phone.Do) and prints the screen after each.
using System;

namespace Launcher
{
    static class Program
    {
        static int Main(string[] args)
        {
            string server = null, data = null, link = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else link = args[i];
            }
            // The back-end where README starts it, on this machine.
            if (server == null && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CRM_SERVER"))) server = "http://127.0.0.1:5080/";
            Phone phone;
            try
            {
                phone = Phone.Start(server, data, link);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app did not start: " + e);
                return 1;
            }
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                try
                {
                    Console.WriteLine(phone.Do(line));
                }
                catch (CommandException e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                catch (Exception e)
                {
                    // An exception the app left unhandled on its main thread ended it (its crash handlers have logged it).
                    Console.WriteLine("! the app stopped: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }
    }
}
