/*
 * Builds rate-lookup URLs for a street address or a latitude/longitude pair, calls the location
 * service over HTTP and parses its XML reply into a Location. URLAddress and URLCoordinates each
 * replace CurrentLocation with a fresh record holding the search inputs, so one of them must run
 * before CallLocationService. CallLocationService fills that same record through ParseResponseXML
 * and sets its ResultsCode. The static helpers build the display strings for both the searched and
 * the found address, padding and joining the ZIP and plus-four parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ModernHttpClient;

namespace VelraDor.Data
{
    public class GISData
    {
        /// <summary>
        /// Read once when the type is first used; setting the environment variable swaps the
        /// service base URL, and every built URL is this value plus a relative page and query.
        /// </summary>
        private static string _LocationServiceEndpoint = Environment.GetEnvironmentVariable("VELRADOR_RATE_ENDPOINT") ?? @"https://webgis.dor.wa.gov/WebAPI/";

        /// <summary>
        /// Shared state between the URL builders and CallLocationService: each URL build replaces
        /// it, and the response parse fills it in place, so a later build discards the earlier
        /// result.
        /// </summary>
        public Location CurrentLocation = new Location();

        /// <summary>
        /// Street, city and zip must be non-null, since they are encoded or their lengths read.
        /// Street and city are URL-encoded, and the ZIP is split only when it is longer than five
        /// characters.
        /// </summary>
        public string URLAddress(string street, string city, string zip)
        {
            CurrentLocation = new Location()
            {
                SearchStreet = street,
                SearchCity = city,
                SearchZip = zip,
                SearchLatitude = 0,
                SearchLongitude = 0
            };
            string address = WebUtility.UrlEncode(street);
            string addressCity = WebUtility.UrlEncode(city);
            string url = "";
            if (zip.Length > 5)
            {
                // For "12345-6789" zip5 is "12345" and zip4 is "6789" once the dash is removed; a
                // plain "12345" takes the else branch and sends an empty plus4 parameter.
                string zip5 = zip.Substring(0, 5);
                string zip4 = zip.Substring(5).Replace("-", "").Trim();
                // The search text is formatted the same way as the found address, which lets
                // _GetSummary compare the two as strings.
                CurrentLocation.SearchLocation = FormatAddress(street, city, zip5, zip4);
                url = @"AddressRates.aspx?output=xml&ver=3&addr=" + address + "&city=" + addressCity + "&zip=" + zip5 + "&plus4=" + zip4;
            }
            else
            {
                CurrentLocation.SearchLocation = FormatAddress(street, city, zip, "");
                url = @"AddressRates.aspx?output=xml&ver=3&addr=" + address + "&city=" + addressCity + "&zip=" + zip + "&plus4=";
            }

            return _LocationServiceEndpoint + url;
        }

        public string URLCoordinates(double latitude, double longitude)
        {
            // Street, city and ZIP are blanked so only the coordinates describe the search;
            // SearchLocation uses six decimals, e.g. 47.0379 and -122.9007 give
            // "(47.037900,-122.900700)".
            CurrentLocation = new Location()
            {
                SearchStreet = "",
                SearchCity = "",
                SearchZip = "",
                SearchLatitude = latitude,
                SearchLongitude = longitude,
                SearchLocation = "(" + latitude.ToString("F6") + "," + longitude.ToString("F6") + ")"
            };
            // Coordinates go in the query with a dot as the decimal separator, whatever the
            // device's culture.
            string url = @"LatLongRates.aspx?output=xml&ver=3&latitude=" + latitude.ToString(CultureInfo.InvariantCulture) + "&longitude=" + longitude.ToString(CultureInfo.InvariantCulture);
            return _LocationServiceEndpoint + url;
        }


        /// <summary>
        /// Sends a GET for a URL from URLAddress or URLCoordinates and writes the outcome into
        /// CurrentLocation. Exceptions from the request, such as the 30-second timeout or a network
        /// failure, reach the caller; only an HTTP error status leads to code 9.
        /// </summary>
        public async Task CallLocationService(string url)
        {
            App.Log(">>>>> Xamarin.GISData.CallLocationService(url:" + url + ")");
            //create http client with a 30 second timeout
            var client = new HttpClient(new NativeMessageHandler());
            client.DefaultRequestHeaders.Add("Accept", "application/xml");
            client.Timeout = new TimeSpan(0, 0, 30);

            var uri = new Uri(string.Format(url, string.Empty));
            var response = await client.GetAsync(uri);
            if (response.IsSuccessStatusCode)
            {
                var xml = await response.Content.ReadAsStringAsync();
                // The parse fills CurrentLocation's fields, and its return value, which is
                // negative for a reply it cannot read, becomes the results code.
                CurrentLocation.ResultsCode = ParseResponseXML(xml, CurrentLocation);
            }
            else
            {
                if (CurrentLocation != null)
                {
                    CurrentLocation.ResultsCode = 9; //No Internet Connection Error Code
                }
            }
        }


        /// <summary>
        /// Parses XML from location service and loads the data into the supplied location
        /// </summary>
        public static int ParseResponseXML(string text, Location location)
        {
            App.Log(">>>>> Xamarin.GISData.ParseResponseXML() -> Location Service Response: " + text);
            XDocument xmlDoc = XDocument.Parse(text);
            // Root.Document is the document itself, so this finds the root element only when it is
            // named response; any other root returns -1.
            XElement response = xmlDoc.Root.Document.Element("response");
            if (response == null)
            {
                return -1;
            }
            // The header attributes are copied for every reply, including a no-match, before the
            // result code is checked; a missing or non-numeric rate attribute makes float.Parse
            // throw.
            string result = response.Attribute("result")?.Value;
            string locationCode = response.Attribute("loccode")?.Value;
            string confirmation = response.Attribute("conf")?.Value;
            string taxrate = response.Attribute("rate")?.Value;
            location.DebugHint = XElementHasAttribute(response, "debughint") ? response.Attribute("debughint").Value : "";
            location.LocationCode = locationCode;
            location.ConfirmationCode = confirmation;
            location.SalesTaxRate = float.Parse(taxrate, CultureInfo.InvariantCulture);

            // Codes are compared as strings, e.g. "3" sorts before "6", so the single-digit codes
            // 0 to 5 fill in the found-address details, and codes 6 to 9 leave them as they were.
            if (result.CompareTo("6") < 0) //no match code is 6
            {
                XElement results = response.Element("results");
                XElement rate = response.Element("rate");
                if (results == null || results.Attributes() == null)
                {
                    return -2;       //did not parse response properly
                }
                string foundaddress = results.Attribute("location").Value;
                string foundcity = results.Attribute("city").Value;
                string foundzip = results.Attribute("zip").Value;
                // Only plus4 is optional here; the other results and rate attributes must exist,
                // or reading Value throws.
                string foundzip4 = XElementHasAttribute(results, "plus4") ? results.Attribute("plus4").Value : "";
                string foundlatitude = results.Attribute("latitude").Value;
                string foundlongitude = results.Attribute("longitude").Value;
                string foundjurisdiction = rate.Attribute("jurisdiction").Value;
                string foundcounty = rate.Attribute("county").Value;
                location.Tribe = rate.Attribute("tribe").Value;
                location.FoundStreet = foundaddress;
                location.FoundZip =  FormatZip(foundzip, foundzip4);
                location.FoundCity = foundcity;
                location.FoundJurisdiction = foundjurisdiction;
                location.FoundCounty = foundcounty;
                location.FoundLatitude = double.Parse(foundlatitude, CultureInfo.InvariantCulture);
                location.FoundLongitude = double.Parse(foundlongitude, CultureInfo.InvariantCulture);
                location.FoundLocation = FormatAddress(foundaddress, foundcity, foundzip, foundzip4);
                // FormatAddress yields exactly "WA" when street, city and ZIP are all empty,
                // because its empty-city branch adds " WA " and the result is then trimmed.
                if (location.FoundLocation == "WA") 
                {
                    //There is no street name or zip code in result. Return lat/longs
                    location.FoundLocation = "(" + location.FoundLatitude.ToString("F6") + "," + location.FoundLongitude.ToString("F6") + ")";
                }
            }
            return int.Parse(result ?? "-3");
        }


        /// <summary>
        /// Matches by local name only, so an attribute with that name in any XML namespace counts;
        /// an element with no attributes returns false.
        /// </summary>
        public static bool XElementHasAttribute(XElement element, string attribute)
        {
            var attributes = new List<XAttribute>(element.Attributes());
            for (int i = 0; i < attributes.Count; i++)
            {
                if (attributes[i].Name.LocalName == attribute) return true;
            }
            return false;
        }


        /// <summary>
        /// Joins the parts as "street, city, WA zip-plus4", skipping an empty street or ZIP; e.g.
        /// "100 Main St", "Olympia", "98501" and "12" give "100 Main St, Olympia, WA 98501-0012".
        /// Street and city must be non-null.
        /// </summary>
        public static string FormatAddress(string street, string city, string zip, string plus4)
        {
            string formattedAddress = "";
            if (street.Length > 0) { formattedAddress += street + ", "; }
            if (city.Length > 0)
            {
                formattedAddress += city + ", " + "WA ";
            }
            else
            {
                // With no city the state still appears: street "1 A St" and ZIP "98501" give "1 A
                // St,  WA 98501", with two spaces before WA.
                formattedAddress += " " + "WA ";
            }
            string plusFour = FormatPlus4(plus4);
            string formattedZip = FormatZip(zip, plusFour);
            if (formattedZip.Length > 0) { formattedAddress += formattedZip; }
            // Runs on the whole joined string, so text in the street part is renamed as well.
            formattedAddress = formattedAddress.Replace("Sea Tac ", "Seatac ");
            return formattedAddress.Trim();
        }


        /// <summary>
        /// One to three characters are left-padded with zeros to four, e.g. "7" becomes "0007";
        /// empty input, input longer than four characters, or all zeros such as "0" give an empty
        /// string.
        /// </summary>
        public static string FormatPlus4(string zip)
        {
            if (zip.Length == 0 || zip.Length > 4) { return ""; }
            if (zip.Length == 1) { zip = "000" + zip; }
            else if (zip.Length == 2) { zip = "00" + zip; }
            else if (zip.Length == 3) { zip = "0" + zip; }
            return zip == "0000" ? "" : zip;
        }


        /// <summary>
        /// Returns "zip-plus4" with both parts trimmed, the bare trimmed ZIP when plus4 is empty,
        /// and an empty string when the ZIP itself is empty, even if plus4 is set.
        /// </summary>
        public static string FormatZip(string zip, string plus4)
        {
            if (string.IsNullOrEmpty(zip)) return String.Empty;
            if (string.IsNullOrEmpty(plus4)) return zip.Trim();
            return string.Format("{0}-{1}", zip.Trim(), plus4.Trim());
        }


        /// <summary>
        /// Lower-cases the text, then upper-cases the first character and each character after
        /// whitespace. For a word after whitespace that starts with "Mc" plus a letter, that letter
        /// is capitalised too, e.g. "1 mcdonald st" becomes "1 McDonald St".
        /// </summary>
        private static string _SetTitleCase(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            char[] temp = value.ToLower().ToCharArray();
            temp[0] = char.ToUpper(temp[0]);
            for (int i = 1; i < temp.Length; i++)
            {
                if (char.IsWhiteSpace(temp[i - 1]))
                {
                    temp[i] = char.ToUpper(temp[i]); //Special case for doing Mc names
                    if (temp[i] == 'M' && i + 2 < temp.Length - 1 && temp[i + 1] == 'c' && char.IsLetter(temp[i + 2]))
                    {
                        temp[i + 2] = char.ToUpper(temp[i + 2]);
                        i = i + 2;
                    }
                }
            }
            string result = new string(temp);
            // Tokens match only with a space on each side, so one at the very start or end of the
            // text stays; matched tokens are dropped, and compass abbreviations such as " Nw " are
            // upper-cased.
            return result.Replace(" Non rta ", " ").Replace(" Hbz ", " ").Replace(" RTA ", " ").Replace(" Rta ", " ").Replace(" rta ", " ")
            .Replace(" PTBA ", " ").Replace(" Ptba ", " ").Replace(" ptba ", " ").Replace(" Nw ", " NW ").Replace(" Ne ", " NE ")
            .Replace(" Se ", " SE ").Replace(" Sw ", " SW ").Replace(" Sea Tac ", " Seatac ");
        }
    }
}
