/*
 * Holds one tax-rate lookup: the search inputs, the address and rate the service found, its codes,
 * a timestamp and an optional taxable amount. It is stored through SQLite attributes, with
 * ResultsCode and DebugHint left out as columns. Most display fields raise PropertyChanged through
 * SetProperty so bound views update. Read-only properties derive text from the stored values:
 * quarter dates from TimeStamp, currency figures from TaxedAmount and SalesTaxRate, a CSV row
 * matching CSVHeader, and a plain-text summary. Clone copies every settable value into a new
 * instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Text;
using SQLite;

namespace VelraDor.Data
{
    public class Location : INotifyPropertyChanged
    {
        public enum LocationRecordState
        {
            New,
            Parsed,
            Failed,
            Cancelled,
            Saved
        };

        public enum LocationRecordSource
        {
            New,
            Coordinates,
            Address,
            List
        }

        /// <summary>
        /// Assigned by SQLite on insert; a record not yet saved keeps 0.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        /// <summary>
        /// Not stored, so a record loaded from the database comes back with code 0.
        /// </summary>
        [Ignore] public int ResultsCode { get; set; } //0=success, 1-5 partial success, 6-9 failure
        [Ignore] public string DebugHint { get; set; } = ""; //Internal use only, do not include in export, internal telemetry

        /// <summary>
        /// These and TimeStamp are set by their initializers and again by the constructor, so every
        /// new record starts at New, stamped with its creation time.
        /// </summary>
        public LocationRecordState RecordState { get; set; } = LocationRecordState.New;
        public LocationRecordSource RecordSource { get; set; } = LocationRecordSource.New;
        public DateTime TimeStamp { get; set; } = DateTime.Now;

        /// <summary>
        /// These plain auto-properties raise no PropertyChanged, unlike the properties built on
        /// SetProperty, so a bound view is not told when they change.
        /// </summary>
        public string ConfirmationCode { get; set; } = "";
        public string LocationCode { get; set; } = "";
        public string MapMarkerLabel { get; set; } = "";

        private string _Title = "";
        /// <summary>
        /// Setting a property to its current value raises nothing, because SetProperty compares
        /// before storing.
        /// </summary>
        public string Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value, "Title");
        }

        //Search arguments make up the desired location
        private string _SearchLocation = "";
        public string SearchLocation
        {
            get => _SearchLocation;
            set => SetProperty(ref _SearchLocation, value, "SearchLocation");
        }

        private string _SearchStreet = "";
        public string SearchStreet
        {
            get => _SearchStreet;
            set => SetProperty(ref _SearchStreet, value, "SearchStreet");
        }

        private string _SearchCity = "";
        public string SearchCity
        {
            get => _SearchCity;
            set => SetProperty(ref _SearchCity, value, "SearchCity");
        }

        private string _SearchZip = "";
        public string SearchZip
        {
            get => _SearchZip;
            set => SetProperty(ref _SearchZip, value, "SearchZip");
        }

        /// <summary>
        /// Stays 0 for address searches; _GetSummary treats a zero latitude or longitude as an
        /// address search.
        /// </summary>
        private double _SearchLatitude = 0;
        public double SearchLatitude
        {
            get => _SearchLatitude;
            set => SetProperty(ref _SearchLatitude, value, "SearchLatitude");
        }

        private double _SearchLongitude = 0;
        public double SearchLongitude
        {
            get => _SearchLongitude;
            set => SetProperty(ref _SearchLongitude, value, "SearchLongitude");
        }

        //Found location is the closest thing to the desired location that we support
        private string _FoundLocation = "";
        /// <summary>
        /// Compared as a string with SearchLocation in _GetSummary to decide whether to report one
        /// matched location or separate searched and found lines.
        /// </summary>
        public string FoundLocation
        {
            get => _FoundLocation;
            set => SetProperty(ref _FoundLocation, value, "FoundLocation");
        }

        private string _FoundStreet = "";
        public string FoundStreet
        {
            get => _FoundStreet;
            set => SetProperty(ref _FoundStreet, value, "FoundStreet");
        }

        private string _FoundCity = "";
        public string FoundCity
        {
            get => _FoundCity;
            set => SetProperty(ref _FoundCity, value, "FoundCity");
        }

        private string _FoundZip = "";
        public string FoundZip
        {
            get => _FoundZip;
            set => SetProperty(ref _FoundZip, value, "FoundZip");
        }

        private double _FoundLatitude = 0;
        public double FoundLatitude
        {
            get => _FoundLatitude;
            set => SetProperty(ref _FoundLatitude, value, "FoundLatitude");
        }

        private double _FoundLongitude = 0;
        public double FoundLongitude
        {
            get => _FoundLongitude;
            set => SetProperty(ref _FoundLongitude, value, "FoundLongitude");
        }

        private string _FoundJurisdiction = "";
        public string FoundJurisdiction
        {
            get => _FoundJurisdiction;
            set => SetProperty(ref _FoundJurisdiction, value, "FoundJurisdiction");
        }


        private string _FoundCounty = "";
        public string FoundCounty
        {
            get => _FoundCounty;
            set => SetProperty(ref _FoundCounty, value, "FoundCounty");
        }

        public bool IsAddressMatch { get; set; } = false;

        /// <summary>
        /// Month abbreviation in the current culture, upper-cased, and a two-digit day; e.g. the
        /// 5th of March gives "MAR" and "05" in English.
        /// </summary>
        public string MMM => TimeStamp.ToString("MMM").ToUpper();
        public string DD => TimeStamp.Day.ToString("00");
        public string YYYY => TimeStamp.Year.ToString();

        public string MonthYear => TimeStamp.ToString("MMMM") + " " + TimeStamp.Year.ToString();

        /// <summary>
        /// Calendar quarter containing TimeStamp, e.g. any day in May gives "04/01/yy - 06/30/yy"
        /// with the stamp's two-digit year.
        /// </summary>
        public string EffectiveDates => _FirstDayOfQuarter(TimeStamp) + " - " + _LastDayOfQuarter(TimeStamp);

        public readonly Color NotEffectiveColor = Styling.ExpiredColor;
        public readonly Color EffectiveColor = Styling.DarkText;
        /// <summary>
        /// True only when TimeStamp lies in the same calendar quarter and two-digit year as the
        /// current clock, since the quarter-start strings include the year.
        /// </summary>
        public bool IsCurrentRate()
        {
            return _FirstDayOfQuarter(TimeStamp) == _FirstDayOfQuarter(DateTime.Now);
        }

        private double _TaxedAmount = 0;
        public double TaxedAmount
        {
            get => _TaxedAmount;
            set => SetProperty(ref _TaxedAmount, value, "TaxedAmount");
        }
        /// <summary>
        /// A fraction rather than a percentage, because the amount properties multiply it straight
        /// into the taxable amount; like the codes, it raises no PropertyChanged.
        /// </summary>
        public float SalesTaxRate { get; set; } = 0;

        public string SalesTaxRateFormatted 
        {
            get
            {
                // The custom format has no leading zero, so 0.0865 gives ".0865", and 0.065 gives
                // ".0650", which the check below shortens to ".065".
                string formattedRate = SalesTaxRate.ToString(".0000");
                if (formattedRate.EndsWith("0")) // trim off the 4th zero at the end
                {
                    return SalesTaxRate.ToString(".000");
                }
                else
                {
                    return formattedRate;
                }
            }
        } 

        public string TaxedAmountFormatted
        {
            // The double is converted to decimal, then formatted as currency in the current
            // culture.
            get { return Convert.ToDecimal(TaxedAmount).ToString("c"); }
        }

        public string TaxAmountFormatted
        {
            // Tax is the amount times the rate, rounded to cents with halves rounded away from
            // zero, e.g. 10 × 0.0865 = 0.865 becomes 0.87.
            get { return Math.Round(Convert.ToDecimal(TaxedAmount) * Convert.ToDecimal(SalesTaxRate), 2, MidpointRounding.AwayFromZero).ToString("c"); }
        }


        public string TotalAmountFormatted
        {
            get
            {
                decimal taxableAmount = Convert.ToDecimal(TaxedAmount);
                // The total is rounded once, after adding, e.g. 10 + 0.865 = 10.865 gives 10.87.
                return Math.Round(taxableAmount + (taxableAmount * Convert.ToDecimal(SalesTaxRate)), 2, MidpointRounding.AwayFromZero).ToString("c");
            }
        }
        /// <summary>
        /// Uses the found coordinates, not the searched ones, with six decimals each.
        /// </summary>
        public string Coordinates
        {
            get { return "("+ _FoundLatitude.ToString("F6") + "," + _FoundLongitude.ToString("F6") + ")"; }
        }

        private string _Tribe = "";
        public string Tribe
        {
            get => _Tribe;
            set => SetProperty(ref _Tribe, value, "Tribe");
        }
        /// <summary>
        /// Plain-text form of the summary, with newline breaks between lines.
        /// </summary>
        public string TextBody
        {
            get
            {
                return _GetSummary(false);
            }
        }


        /// <summary>
        /// Ten quoted column names, in the same order as CSVValues writes its fields.
        /// </summary>
        public static string CSVHeader
        {
            get
            {
                return "\"DATE\",\"TITLE\",\"LOCATION\",\"COORDINATES\",\"RATE\",\"LOCATION CODE\",\"CONFIRMATION NUMBER\",\"TAXABLE AMOUNT\",\"TAX\",\"TOTAL\"";
            }
        }


        /// <summary>
        /// Each field goes through _FormatCSVField, so the currency fields lose their symbol but
        /// keep their group separators inside the quotes.
        /// </summary>
        public string CSVValues
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Month/day/year with a 12-hour clock and an AM/PM designator.
                sb.Append(_FormatCSVField(TimeStamp.ToString("MM/dd/yyyy hh:mm:ss tt"))).Append(@",");
                sb.Append(_FormatCSVField(_Title)).Append(@",");
                sb.Append(_FormatCSVField(_FoundLocation)).Append(@",");
                sb.Append(_FormatCSVField(Coordinates)).Append(@",");
                sb.Append(_FormatCSVField(SalesTaxRateFormatted)).Append(@",");
                sb.Append(_FormatCSVField(LocationCode)).Append(@",");
                sb.Append(_FormatCSVField(ConfirmationCode)).Append(@",");
                sb.Append(_FormatCSVField(TaxedAmountFormatted)).Append(@",");
                sb.Append(_FormatCSVField(TaxAmountFormatted)).Append(@",");
                sb.Append(_FormatCSVField(TotalAmountFormatted));
                return sb.ToString();
            }
        }

        public Location()
        {
            TimeStamp = DateTime.Now;
            RecordState = LocationRecordState.New;
            RecordSource = LocationRecordSource.New;
        }

        /// <summary>
        /// Strips dollar signs and commas and trims before parsing with the current culture, e.g.
        /// "$1,234.50" gives 1234.5. Null or empty input returns false with 0, as does text that
        /// still fails to parse.
        /// </summary>
        public static bool ParseCurrencyAsDouble(string amount, out double parsedAmount)
        {
            parsedAmount = 0;
            if (string.IsNullOrEmpty(amount))
            {
                return false;
            }
            return double.TryParse(amount.Replace("$", "").Replace(",", "").Trim(), out parsedAmount);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs by object.Equals, and
        /// returns whether anything changed; callers here pass the property name explicitly.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            if (object.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Nothing is raised when no handler has subscribed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Returns the quarter's first day as mm/dd/yy. _LastDayOfQuarter mirrors it with the last
        /// day, and both feed EffectiveDates, while IsCurrentRate compares only this start string.
        /// </summary>
        private static string _FirstDayOfQuarter(DateTime date)
        {
            string quarterYear = date.ToString("yy");
            int monthNumeber = date.Month;
            if (monthNumeber >= 1 && monthNumeber <= 3) { return "01/01/" + quarterYear; }
            else if (monthNumeber >= 4 && monthNumeber <= 6) { return "04/01/" + quarterYear; }
            else if (monthNumeber >= 7 && monthNumeber <= 9) { return "07/01/" + quarterYear; }
            else if (monthNumeber >= 10 && monthNumeber <= 12) { return "10/01/" + quarterYear; }
            else { return ""; }
        }
        private static string _LastDayOfQuarter(DateTime date)
        {
            string quarterYear = date.ToString("yy");
            int monthNumeber = date.Month;
            if (monthNumeber >= 1 && monthNumeber <= 3) { return "03/31/" + quarterYear; }
            else if (monthNumeber >= 4 && monthNumeber <= 6) { return "06/30/" + quarterYear; }
            else if (monthNumeber >= 7 && monthNumeber <= 9) { return "09/30/" + quarterYear; }
            else if (monthNumeber >= 10 && monthNumeber <= 12) { return "12/31/" + quarterYear; }
            else { return ""; }
        }

        /// <summary>
        /// Builds the summary line by line with the chosen break. It adds an optional title, then
        /// one Matched Location line or separate Searched and Found lines, then the date, rate and
        /// codes. The amounts come last, and only when a positive taxable amount is set; every
        /// section ends with a break.
        /// </summary>
        private string _GetSummary(bool isHtml)
        {
            string body = "";
            string requestedAddress = "";
            string foundAddress = "";
            string taxAmounts = ""; //taxable, tax, total
            string taxSummary = ""; //date, rate, loc code, conf code
            string linebreak = "";
            if (isHtml) { linebreak = "<br/>"; } else { linebreak = Environment.NewLine; }
            taxAmounts = "Taxable Amount: " + TaxedAmountFormatted + linebreak + "Tax Due: " + TaxAmountFormatted + linebreak + "Total: " + TotalAmountFormatted;
            taxSummary = "Date: " + TimeStamp.ToString("MM/dd/yyyy hh:mm:ss tt") + linebreak + "Sales Tax Rate: " + SalesTaxRateFormatted + linebreak + "Location Code: " + LocationCode + linebreak + "Confirmation Code: " + ConfirmationCode;
            if (_Title != null && _Title.Length > 0) { body += _Title + linebreak; }
            if (_SearchLocation != null) { requestedAddress = _SearchLocation; }
            if (_FoundLocation != null) { foundAddress += _FoundLocation; }
            // A single line is used only when the search text equals the found text exactly and is
            // not empty.
            if (requestedAddress == foundAddress && requestedAddress.Length > 0) { body += "Matched Location: " + foundAddress + linebreak; }
            else
            {
                // An address search leaves both search coordinates at 0, so a zero in either one
                // picks the Address wording.
                if (requestedAddress.Length > 0) { body += "Searched" + ((_SearchLatitude == 0 || _SearchLongitude == 0) ? " Address " : " GPS Position ") + requestedAddress + linebreak; }
                if (foundAddress.Length > 0) { body += "Found Location: " + foundAddress + linebreak; }
            }
            body += taxSummary + linebreak;
            if (_TaxedAmount > 0) { body += taxAmounts + linebreak; }

            return body;
        }


        /// <summary>
        /// Wraps the value in double quotes, e.g. "$1,234.50" becomes 1,234.50 in quotes, so its
        /// comma stays inside one field.
        /// </summary>
        private static string _FormatCSVField(string value)
        {
            StringBuilder formattedString = new StringBuilder("\"");
            foreach (char c in value)
            {
                // Fields are surrounded with double quotes, so double quotes inside the value are dropped.
                // ... but also excel doesn't like multi-line strings anyway, so get rid of those characters entirely.
                // ... and let's not include dollar signs that excel is making type double.
                if (c != '\"' && c != '\r' && c != '\n' && c != '$')
                {
                    formattedString.Append(c);
                }
            }
            formattedString.Append(@"""");
            return formattedString.ToString();
        }


        /// <summary>
        /// Copies through the property setters onto a fresh instance, so no PropertyChanged
        /// handlers carry over; Id is copied too, so the clone has the same primary key.
        /// </summary>
        public Location Clone()
        {
            return new Location()
            {
                Title = Title,
                Id = Id,
                ResultsCode = ResultsCode,
                DebugHint = DebugHint,
                RecordState = RecordState,
                RecordSource = RecordSource,
                TimeStamp = TimeStamp,
                SearchLocation = SearchLocation,
                SearchStreet = SearchStreet,
                SearchCity = SearchCity,
                SearchZip = SearchZip,
                SearchLatitude = SearchLatitude,
                SearchLongitude = SearchLongitude,
                FoundLocation = FoundLocation,
                FoundStreet = FoundStreet,
                FoundCity = FoundCity,
                FoundZip = FoundZip,
                FoundLatitude = FoundLatitude,
                FoundLongitude = FoundLongitude,
                FoundJurisdiction = FoundJurisdiction,
                FoundCounty = FoundCounty,
                IsAddressMatch = IsAddressMatch,
                ConfirmationCode = ConfirmationCode,
                LocationCode = LocationCode,
                MapMarkerLabel = MapMarkerLabel,
                TaxedAmount = TaxedAmount,
                SalesTaxRate = SalesTaxRate,
                Tribe = Tribe
            };
        }

        public object Migrate()
        {
            return null;
        }
    }
}
