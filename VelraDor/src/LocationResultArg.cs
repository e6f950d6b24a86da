/*
 * Holds one location fix and formats it for display. ToString builds a tabbed, multi-line report
 * on Android and a shorter report on iOS that hides the provider and accuracy. On any other
 * platform it returns an empty string.
 */
using System;
using Xamarin.Forms;

namespace VelraDor
{
    public class LocationResultArg
    {
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double RunTime { get; set; }
        public double Accuracy { get; set; }
        public int Satellites { get; set; }

        public override string ToString()
        {
            // Run times over 1000 are shown in seconds with three decimals, so 2500 gives "2.500
            // Seconds". A value of 1000 or less is shown as is, so 800 gives "800 Milliseconds".
            string timeStr = (RunTime > 1000) ? (RunTime / 1000.0).ToString("F3") + " Seconds" : RunTime.ToString() + " Milliseconds";

            if (Device.RuntimePlatform == "Android")
            {
                string result = "\t\tProvider: " + Provider +
                         "\n\t\tLatitude: " + Latitude.ToString() +
                         "\n\t\tLongitude: " + Longitude.ToString() +
                         "\n\t\tAccuracy: " + Accuracy.ToString() + " meters" +
                         "\n\t\tTime To Lock: " + timeStr + "\n";
                // The match is case-sensitive, so only providers containing lowercase "gps" add
                // the satellite count. A null Provider throws here.
                if (Provider.Contains("gps"))
                {
                    result += "\t\tSatellites Used: " + Satellites.ToString();
                }
                return result;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                return "Provider: (iOS Locked Info)" +
                         "\nLatitude: " + Latitude.ToString() +
                         "\nLongitude: " + Longitude.ToString() +
                         "\nAccuracy:  (iOS Locked Info)" +
                         "\nTime To Lock: " + timeStr + "\n";
            }

            return "";
        }
    }
}
