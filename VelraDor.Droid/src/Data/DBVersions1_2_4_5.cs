/*
 * Describes four versions of the on-device location database and converts records from one
 * version's shape to the next. Each version class reports where its file lives (Path, Name,
 * Extension, joined into URI), its table name, an Order and Version number and a schema-change
 * flag. Its nested record type's Migrate builds the next version's record. Versions 1 and 2
 * describe an all-string "locations" table in tax_location.db, and versions 4 and 5 describe typed
 * Location records in Locations.db3. Every Path getter reads MainActivity.Instance, so that
 * instance must exist before Path, URI or ToString is used.
 */
using System;

namespace VelraDor.Droid.Data
{
    /// <summary>
    /// Version 5 of the typed store, whose records migrate into DBVersion6.Location.
    /// </summary>
    public class DBVersion5 : Interfaces.IDBVersion
    {
        #region Public Properties

        public Type RecordType
        {
            // Points at the nested Location below, so callers holding only the interface can find
            // the record class whose Migrate moves a row to version 6.
            get { return typeof(Location); }
        }

        public string Name
        {
            get { return "Locations"; }
        }

        public string Extension
        {
            get { return "db3"; }
        }

        /// <summary>
        /// GetDatabasePath("DB") gives the full path of a database named DB. Removing "/DB" and
        /// appending "/" leaves its folder, for example ".../databases/DB" becomes
        /// ".../databases/". Replace removes every "/DB" in the string, not only the last one.
        /// </summary>
        public string Path
        {
            get {
                // ANDROID 12 SECURITY RESTRICTS ACCESS TO /Data/User/0/<application id>/Files, so use /Data/User/0/<application id> instead
                return MainActivity.Instance.GetDatabasePath("DB").ToString().Replace("/DB", "") + "/"; }
        }

        public string LocationTableName
        {
            get { return "Location"; }
        }

        /// <summary>
        /// Builds on Path, so it has the same MainActivity dependency. For example, a Path of
        /// ".../databases/" gives ".../databases/Locations.db3".
        /// </summary>
        public string URI
        {
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            // Order and Version are both 5 here. DBVersion1 is the only class in this file where
            // the two differ.
            get { return 5; }
        }

        public int Version
        {
            get { return 5; }
        }

        public bool HasSchemaChanges
        {
            // True here and in DBVersion1, false in DBVersion4 and DBVersion2. These are the only
            // per-version flags that tell whether the stored schema changes.
            get { return true; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Produces a short label for logs, trimming the path down to what follows the folder after
        /// "/Application/" when that marker is present.
        /// </summary>
        public override string ToString()
        {
            var uri = URI;
            var applicationIndex = uri.IndexOf("/Application/");
            if (applicationIndex != -1)
                uri = uri.Substring(uri.IndexOf("/", applicationIndex + "/Application/".Length) + 1);
            return "URI:" + uri + ", VERSION:" + Version.ToString() + ", ORDER:" + Order.ToString();
        }

        #endregion Public Methods

        /// <summary>
        /// Wraps the shared VelraDor.Data.Location so that a version 5 row can report itself as an
        /// IRecordVersion and be carried forward.
        /// </summary>
        public class Location : VelraDor.Data.Location, Interfaces.IRecordVersion
        {
            #region Public Methods

            /// <summary>
            /// Copies each listed field from the base record into a new DBVersion6.Location and
            /// returns it. The source record is left unchanged.
            /// </summary>
            public Interfaces.IRecordVersion Migrate()
            {
                // Title becomes "Untitled" when it is null or empty, so a migrated record always
                // has a non-empty title. FoundJurisdiction is filled from FoundCity, so a migrated
                // record's jurisdiction starts out equal to its found city.
                var result = new DBVersion6.Location() {
                  RecordState = base.RecordState,
                  RecordSource = base.RecordSource,
                  TimeStamp = base.TimeStamp,
                  Title = (base.Title == null || base.Title.Length == 0 ? "Untitled" : base.Title),
                  SearchLocation = base.SearchLocation,
                  SearchStreet = base.SearchStreet,
                  SearchCity = base.SearchCity,
                  SearchZip = base.SearchZip,
                  SearchLatitude = base.SearchLatitude,
                  SearchLongitude = base.SearchLongitude,
                  FoundLocation = base.FoundLocation,
                  FoundStreet = base.FoundStreet,
                  FoundCity = base.FoundCity,
                  FoundZip = base.FoundZip,
                  FoundLatitude = base.FoundLatitude,
                  FoundLongitude = base.FoundLongitude,
                  FoundJurisdiction = base.FoundCity,
                  FoundCounty = base.FoundCounty,
                  IsAddressMatch = base.IsAddressMatch,
                  ConfirmationCode = base.ConfirmationCode,
                  LocationCode = base.LocationCode,
                  TaxedAmount = base.TaxedAmount,
                  SalesTaxRate = base.SalesTaxRate,
                  MapMarkerLabel = base.MapMarkerLabel,
                  Tribe = base.Tribe
                };
                return result;
            }

            #endregion Public Methods
        }
    }

    /// <summary>
    /// Version 4 of the typed store: same file, table and path rules as DBVersion5, with Order and
    /// Version 4 and no schema change.
    /// </summary>
    public class DBVersion4 : Interfaces.IDBVersion
    {
        #region Public Properties

        public Type RecordType
        {
            get { return typeof(Location); }
        }

        public string Name
        {
            get { return "Locations"; }
        }

        public string Extension
        {
            get { return "db3"; }
        }

        public string Path
        {
            get {
                // ANDROID 12 SECURITY RESTRICTS ACCESS TO /Data/User/0/<application id>/Files, so use /Data/User/0/<application id> instead
                return MainActivity.Instance.GetDatabasePath("DB").ToString().Replace("/DB", "") + "/"; }
        }

        public string LocationTableName
        {
            get { return "Location"; }
        }

        public string URI
        {
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            get { return 4; }
        }

        public int Version
        {
            get { return 4; }
        }

        public bool HasSchemaChanges
        {
            // False, unlike DBVersion5, even though both use Locations.db3 and the "Location"
            // table.
            get { return false; }
        }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            var uri = URI;
            var applicationIndex = uri.IndexOf("/Application/");
            if (applicationIndex != -1)
                uri = uri.Substring(uri.IndexOf("/", applicationIndex + "/Application/".Length) + 1);
            return "URI:" + uri + ", VERSION:" + Version.ToString() + ", ORDER:" + Order.ToString();
        }

        #endregion Public Methods

        public class Location : VelraDor.Data.Location, Interfaces.IRecordVersion
        {
            #region Public Methods

            public Interfaces.IRecordVersion Migrate()
            {
                // Builds a DBVersion5.Location from the same base fields. Title gets the same
                // "Untitled" default for null or empty values, and the remaining listed fields are
                // copied unchanged.
                var result = new DBVersion5.Location() {
                    Title = (base.Title == null || base.Title.Length == 0 ? "Untitled" : base.Title),
                    IsAddressMatch = base.IsAddressMatch,
                    SearchLocation = base.SearchLocation,
                    SearchStreet = base.SearchStreet,
                    SearchCity = base.SearchCity,
                    SearchZip = base.SearchZip,
                    FoundStreet = base.FoundStreet,
                    FoundCity = base.FoundCity,
                    FoundCounty = base.FoundCounty,
                    FoundZip = base.FoundZip,
                    FoundLocation = base.FoundLocation,
                    SalesTaxRate = base.SalesTaxRate,
                    LocationCode = base.LocationCode,
                    ConfirmationCode = base.ConfirmationCode,
                    SearchLatitude = base.SearchLatitude,
                    SearchLongitude = base.SearchLongitude,
                    FoundLatitude = base.FoundLatitude,
                    FoundLongitude = base.FoundLongitude,
                    TaxedAmount = base.TaxedAmount,
                    TimeStamp = base.TimeStamp,
                    RecordSource = base.RecordSource,
                    RecordState = base.RecordState,
                    MapMarkerLabel = base.MapMarkerLabel,
                    Tribe = base.Tribe,
                };
                return result;
            }
            #endregion Public Methods
        }
    }

    /// <summary>
    /// Version 1 of the older all-string store, held in tax_location.db with the table "locations".
    /// </summary>
    public class DBVersion1 : Interfaces.IDBVersion
    {
        #region Public Properties

        public Type RecordType
        {
            get { return typeof(locations); }
        }

        public string Name
        {
            get { return "tax_location"; }
        }

        public string Extension
        {
            get { return "db"; }
        }

        public string Path
        {
            get {
                // ANDROID 12 SECURITY RESTRICTS ACCESS TO /Data/User/0/<application id>/Files, so use /Data/User/0/<application id> instead
                return MainActivity.Instance.GetDatabasePath("DB").ToString().Replace("/DB", "") + "/"; }
        }

        public string LocationTableName
        {
            get { return "locations"; }
        }

        public string URI
        {
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            get { return 1; }
        }

        public int Version
        {
            // Reports 2, the same Version as DBVersion2, so Order (1 against 2) is what tells the
            // two apart.
            get { return 2; }
        }

        public bool HasSchemaChanges
        {
            get { return true; }
        }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            var uri = URI;
            var applicationIndex = uri.IndexOf("/Application/");
            if (applicationIndex != -1)
                uri = uri.Substring(uri.IndexOf("/", applicationIndex + "/Application/".Length) + 1);
            return "URI:" + uri + ", VERSION:" + Version.ToString() + ", ORDER:" + Order.ToString();
        }

        #endregion Public Methods

        /// <summary>
        /// Column-for-column copy of DBVersion2.locations. Every column is a string, including
        /// coordinates, rates, amounts and dates, which are only parsed when version 2 migrates.
        /// </summary>
        public class locations : Interfaces.IRecordVersion
        {
            #region Public Properties

            /// <summary>
            /// The key is a string, so values come back as text and are never read as numbers here.
            /// </summary>
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public string _id
            {
                get;
                set;
            }

            public string title
            {
                get;
                set;
            }

            public string matched
            {
                get;
                set;
            }

            public string address
            {
                get;
                set;
            }

            public string street
            {
                get;
                set;
            }

            public string city
            {
                get;
                set;
            }

            public string zipcode
            {
                get;
                set;
            }

            public string taxrate
            {
                get;
                set;
            }

            public string period
            {
                get;
                set;
            }

            public string locationcode
            {
                get;
                set;
            }

            public string confirm
            {
                get;
                set;
            }

            public string latitude
            {
                get;
                set;
            }

            public string longitude
            {
                get;
                set;
            }

            public string amount
            {
                get;
                set;
            }

            public string date
            {
                get;
                set;
            }

            public string created
            {
                get;
                set;
            }

            public string modified
            {
                get;
                set;
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Returns null instead of a newer record, so a caller that chains Migrate calls must
            /// check for null after a version 1 row.
            /// </summary>
            public Interfaces.IRecordVersion Migrate()
            {
                return null;
            }
            #endregion Public Methods
        }
    }

    /// <summary>
    /// Version 2 of the all-string store. It shares the file and table with DBVersion1, and its
    /// records migrate into DBVersion3.Location.
    /// </summary>
    public class DBVersion2 : Interfaces.IDBVersion
    {
        #region Public Properties

        public Type RecordType
        {
            get { return typeof(locations); }
        }

        public string Name
        {
            get { return "tax_location"; }
        }

        public string Extension
        {
            get { return "db"; }
        }

        public string Path
        {
            get {
                // ANDROID 12 SECURITY RESTRICTS ACCESS TO /Data/User/0/<application id>/Files, so use /Data/User/0/<application id> instead
                return MainActivity.Instance.GetDatabasePath("DB").ToString().Replace("/DB", "") + "/"; }
        }

        public string LocationTableName
        {
            get { return "locations"; }
        }

        public string URI
        {
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            get { return 2; }
        }

        public int Version
        {
            get { return 2; }
        }

        public bool HasSchemaChanges
        {
            get { return false; }
        }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            var uri = URI;
            var applicationIndex = uri.IndexOf("/Application/");
            if (applicationIndex != -1)
                uri = uri.Substring(uri.IndexOf("/", applicationIndex + "/Application/".Length) + 1);
            return "URI:" + uri + ", VERSION:" + Version.ToString() + ", ORDER:" + Order.ToString();
        }

        #endregion Public Methods

        /// <summary>
        /// Same columns as DBVersion1.locations. The difference lies only in Migrate, which here
        /// parses the strings into typed values.
        /// </summary>
        public class locations : Interfaces.IRecordVersion
        {
            #region Public Properties

            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public string _id
            {
                get;
                set;
            }

            public string title
            {
                get;
                set;
            }

            public string matched
            {
                get;
                set;
            }

            public string address
            {
                get;
                set;
            }

            public string street
            {
                get;
                set;
            }

            public string city
            {
                get;
                set;
            }

            public string zipcode
            {
                get;
                set;
            }

            public string taxrate
            {
                get;
                set;
            }

            public string period
            {
                get;
                set;
            }

            public string locationcode
            {
                get;
                set;
            }

            public string confirm
            {
                get;
                set;
            }

            public string latitude
            {
                get;
                set;
            }

            public string longitude
            {
                get;
                set;
            }

            public string amount
            {
                get;
                set;
            }

            public string date
            {
                get;
                set;
            }

            public string created
            {
                get;
                set;
            }

            public string modified
            {
                get;
                set;
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Turns one all-string row into a typed DBVersion3.Location. Each text field is parsed
            /// with a fallback, so bad or missing values never throw.
            /// </summary>
            public Interfaces.IRecordVersion Migrate()
            {
                double dlatitude, dlongitude;
                // TryParse follows the current culture. For example, "47.6" becomes 47.6, while
                // null, "" or "abc" fall back to 0, which is the same as a real coordinate of 0.
                dlatitude = Double.TryParse(latitude, out dlatitude) ? dlatitude : 0;
                dlongitude = Double.TryParse(longitude, out dlongitude) ? dlongitude : 0;
                // Null text columns become "" so that the Trim calls below cannot throw.
                var streetv = (street ?? "");
                var cityv = (city ?? "");
                var zipv = (zipcode ?? "");
                var addressv = (address ?? "");
                float rate;
                // SalesTaxRate is parsed as a float, while amount and coordinates are parsed as
                // doubles. For example, "8.5" becomes 8.5 and an unparsable rate becomes 0.
                rate = float.TryParse(taxrate, out rate) ? rate : 0;
                double dblAmt;
                dblAmt = Double.TryParse(amount, out dblAmt) ? dblAmt : 0;
                DateTime dtDate;
                // An unparsable or missing date becomes DateTime.MinValue rather than the current
                // time. The created, modified, period and _id columns are not carried into the
                // result.
                dtDate = DateTime.TryParse(date, out dtDate) ? dtDate : DateTime.MinValue;
                // The same address, street, city and zip feed both the Search and Found fields,
                // but only the street, city and address copies are trimmed, and zip stays as
                // stored. IsAddressMatch is true only for "true" in any letter case, so "yes" or
                // null give false. A null title becomes "", not "Untitled", and MapMarkerLabel
                // starts empty.
                var result = new DBVersion3.Location() {
                    Title = (title ?? ""),
                    IsAddressMatch = ((matched ?? "").ToLower() == "true"),
                    SearchStreet = streetv,
                    SearchCity = cityv,
                    SearchZip = zipv,
                    SearchLatitude = dlatitude,
                    SearchLongitude = dlongitude,
                    SearchLocation = addressv.Trim(),
                    FoundStreet = streetv.Trim(),
                    FoundCity = cityv.Trim(),
                    FoundZip = zipv,
                    FoundLatitude = dlatitude,
                    FoundLongitude = dlongitude,
                    FoundLocation = addressv.Trim(),
                    LocationCode = locationcode,
                    ConfirmationCode = confirm,
                    SalesTaxRate = rate,
                    TaxedAmount = dblAmt,
                    TimeStamp = dtDate,
                    MapMarkerLabel = "",
                };
                return result;
            }
            #endregion Public Methods
        }
    }
}
