// The device host's console: starts the phone with the app and shows the screen after each command read from
// standard input (a script can be piped in). Options: --instance N (stub server digit), --data DIR (the app's data
// folder), --position LAT,LON, --photo FILE, --vehicle NAME, --job-period SECONDS, --boot (the phone boots: the app
// gets the boot broadcast, its activity is not started).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace DALSAFEN.StubDevice
{
    public static class Program
    {
        private const string Help =
            "commands: tap N|text, type N text, pick N item, back, wait SECONDS, sleep, resume, screen, quit,\n" +
            "          position LAT LON, photo FILE, push key=value..., network on|off,\n" +
            "          vehicle [NAME|off], ignition on|off, speed KMH";

        public static int Main(string[] args)
        {
            var options = new PhoneOptions { DataFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalsafen-phone") };
            var phone = new Phone(options);
            options.Boot = args.Contains("--boot");
            args = args.Where(a => a != "--boot").ToArray();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--instance": options.ApiInstance = int.Parse(value); break;
                    case "--data": options.DataFolder = value; break;
                    case "--job-period": options.JobPeriod = TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture)); break;
                    case "--photo": phone.SetPhoto(value); break;
                    case "--vehicle": phone.SetVehicle(value); break;
                    case "--position":
                        var parts = value.Split(',');
                        phone.SetPosition(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            // The screen is standard output; what the app itself writes to the console goes to the phone's log
            // (console.log in its data folder).
            var echo = Console.IsInputRedirected;
            phone.Start();
            var screen = phone.HostConsole;
            screen.WriteLine(phone.Show());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (echo)
                    screen.WriteLine("> " + line);
                try
                {
                    if (!Run(phone, line, screen))
                        break;
                    screen.WriteLine(phone.Show());
                }
                catch (Exception e)
                {
                    screen.WriteLine("! " + e.Message);
                }
            }

            phone.Dispose();
            return 0;
        }

        /// <summary>Carries out one command; false to quit.</summary>
        private static bool Run(Phone phone, string line, System.IO.TextWriter screen)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var pair = rest.Split(' ', 2);
            switch (words[0].ToLowerInvariant())
            {
                case "tap": phone.Tap(rest); break;
                case "type": phone.Type(pair[0], pair.Length > 1 ? pair[1] : ""); break;
                case "pick": phone.Pick(pair[0], pair.Length > 1 ? pair[1] : ""); break;
                case "back": phone.Back(); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); break;
                case "sleep": phone.Sleep(); break;
                case "resume": phone.Resume(); break;
                case "screen": break;
                case "quit":
                case "exit": return false;
                case "position":
                    phone.SetPosition(double.Parse(pair[0], CultureInfo.InvariantCulture), double.Parse(pair[1], CultureInfo.InvariantCulture));
                    break;
                case "photo": phone.SetPhoto(rest); break;
                case "network": phone.SetNetwork(rest != "off"); break;
                case "vehicle": phone.SetVehicle(rest == "off" ? null : rest.Length == 0 ? "GENX_10001" : rest); break;
                case "ignition": phone.Vehicle.SetIgnition(rest != "off"); break;
                case "speed": phone.Vehicle.SetSpeed(int.Parse(rest)); break;
                case "push":
                    var data = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                        .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                    screen.WriteLine($"(push delivered to {phone.Push(data)} service(s))");
                    break;
                default:
                    screen.WriteLine(Help);
                    break;
            }
            return true;
        }
    }
}
