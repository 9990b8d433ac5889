using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;

namespace DALSAFEN.Tests.HoursOfServiceScreens
{
    /// <summary>
    /// The hours-of-service module on the app's phone (seed: company PIN 1111, operator PIN 1234, carrier "North Haulage
    /// Inc" with Truck 12): from the welcome menu through whichever login checklist pages the module shows (carrier
    /// when the module does not choose it by itself, licence, vehicle scan or fleet list, trailer) to its main tabs.
    /// </summary>
    public static class HosPhone
    {
        public const string Carrier = "=== SelectMotorCarrierPage ===";
        public const string Licence = "=== DriversLicensePage ===";
        public const string VehicleScan = "=== VehicleScanPage ===";
        public const string Trailer = "=== TrailerEntryView ===";
        public const string MainTabs = "=== HOSMainTabbedPage ===";
        public const string Truck = "Truck 12";

        /// <summary>
        /// Signs in, taps Hours of Service and goes through the checklist; returns the main tabs screen. A gateway named
        /// comes on once the last session is signed out, so that session does not connect to it and ask about it.
        /// </summary>
        public static string OpenMainTabs(Phone phone, string gateway = null)
        {
            AppPhone.SignIn(phone, "1111", "1234");
            if (gateway != null)
                phone.SetVehicle(gateway);
            phone.Tap("Hours of Service");
            return Checklist(phone, screen => { });
        }

        /// <summary>Goes through the checklist pages shown, handing each settled screen to <paramref name="seen"/> first.</summary>
        public static string Checklist(Phone phone, Action<string> seen)
        {
            for (var step = 0; step < 10; step++)
            {
                var screen = phone.WaitUntil(s => !s.Contains("Scanning for vehicles") && (s.Contains(Carrier) || s.Contains("=== Dialog") || s.Contains(Licence) || s.Contains(VehicleScan) || s.Contains(Trailer) || s.Contains(MainTabs)),
                    AppPhone.Timeout, "show a checklist page or the main tabs");
                // The carrier page chooses the one carrier by itself once its list is loaded.
                if (screen.Contains(Carrier))
                    Thread.Sleep(2000);
                screen = phone.Show();
                seen(screen);
                if (screen.Contains(MainTabs))
                    return screen;
                if (screen.Contains(Carrier) && Regex.Matches(screen, @"^\[\d+\] North Haulage Inc", RegexOptions.Multiline).Count > 1)
                {
                    // Listed twice, the one carrier is not chosen by itself: chosen by hand (the module then asks
                    // before it drops a connected vehicle).
                    TapRow(phone, screen, "North Haulage Inc");
                }
                else if (screen.Contains("=== Dialog") && screen.Contains("(Continue)"))
                {
                    phone.Tap("Continue");
                }
                else if (screen.Contains(Licence))
                {
                    phone.Type("License number", "D1234567");
                    phone.Pick("State", "Ohio");
                    phone.Pick("License type", "Class A");
                    phone.Type("Date", DateTime.Today.AddYears(2).ToString("yyyy-MM-dd"));
                    phone.Tap("Continue");
                }
                else if (screen.Contains(VehicleScan))
                {
                    // A discovered gateway's row or the fleet list's row; with neither, Skip opens the fleet list.
                    if (!TapRow(phone, screen, Truck))
                    {
                        phone.Tap("Skip");
                        phone.WaitUntil(s => s != screen, AppPhone.Timeout, "show the fleet list");
                        continue;
                    }
                }
                else
                {
                    phone.Tap("Skip");
                }
                phone.WaitUntil(s => Header(s) != Header(screen), AppPhone.Timeout, "leave the page");
            }
            throw new TimeoutException("The checklist did not reach the main tabs:\n" + phone.Show());
        }

        /// <summary>Taps the last numbered row starting with the text (in a list, the row's own tappable frame).</summary>
        private static bool TapRow(Phone phone, string screen, string text)
        {
            var row = Regex.Matches(screen, @"^\s*\[(\d+)\] " + text + @"\b.*$", RegexOptions.Multiline).Cast<Match>().LastOrDefault();
            if (row != null)
                phone.Tap(row.Groups[1].Value);
            return row != null;
        }

        private static string Header(string screen) => screen.Split('\n').FirstOrDefault(line => line.StartsWith("==="));
    }
}
