/*
 * Describes two on-disk layouts of the saved location records, each as an IDBVersion: where its
 * SQLite file lives, its table name, the row class mapped onto that table, and the Order and
 * Version numbers that place it among layouts. Path, Name and Extension join into URI, and
 * ToString shortens URI for display. Each layout nests its own Location row class, whose Migrate
 * turns a row into one of another layout. DBVersion3 rows become DBVersion4 rows, while
 * DBVersion6's Migrate returns null. Both layouts use the same file name, extension and table
 * name, so their files differ only by folder.
 */
using System;

namespace VelraDor.Droid.Data
{
    /// <summary>
    /// Layout with Order 3. Its file is Locations.db3 in the Personal folder, and its rows are the
    /// nested Location class below.
    /// </summary>
    public class DBVersion3 : Interfaces.IDBVersion
    {
        #region Public Properties

        /// <summary>
        /// Refers to the nested DBVersion3.Location row class, not to VelraDor.Data.Location.
        /// </summary>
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
            // Unlike the later layouts, this one resolves to the Personal folder, so a database of
            // this layout is looked up in a different directory from DBVersion4 and later.
            get { return System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/"; }
        }

        public string LocationTableName
        {
            get { return "Location"; }
        }

        /// <summary>
        /// Path already ends in a slash, so for a Personal folder P the URI is P/Locations.db3.
        /// </summary>
        public string URI
        {
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            get { return 3; }
        }

        public int Version
        {
            // Version is 0 while Order is 3, so ordering has to rely on Order rather than Version.
            get { return 0; }
        }

        public bool HasSchemaChanges
        {
            get { return true; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Shortens the URI for display by dropping everything up to and including the folder that
        /// follows "/Application/". For example, "/x/Application/ABC/Documents/Locations.db3"
        /// becomes "URI:Documents/Locations.db3, VERSION:0, ORDER:3".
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
        /// One row of the Location table in this layout. It has no FoundJurisdiction, FoundCounty
        /// or Tribe columns; those appear in DBVersion6.Location.
        /// </summary>
        public class Location : Interfaces.IRecordVersion
        {
            #region Public Properties

            /// <summary>
            /// These are sqlite-net attributes: Id is the table key, and SQLite assigns it when a
            /// row is inserted.
            /// </summary>
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id
            {
                get;
                set;
            }

            public VelraDor.Data.Location.LocationRecordState RecordState
            {
                get;
                set;
            }

            public VelraDor.Data.Location.LocationRecordSource RecordSource
            {
                get;
                set;
            }

            public DateTime TimeStamp
            {
                get;
                set;
            }

            public string Title
            {
                get;
                set;
            }

            public string SearchLocation
            {
                get;
                set;
            }

            public string SearchStreet
            {
                get;
                set;
            }

            public string SearchCity
            {
                get;
                set;
            }

            public string SearchZip
            {
                get;
                set;
            }

            public double SearchLatitude
            {
                get;
                set;
            }

            public double SearchLongitude
            {
                get;
                set;
            }

            public string FoundLocation
            {
                get;
                set;
            }

            public string FoundStreet
            {
                get;
                set;
            }

            public string FoundCity
            {
                get;
                set;
            }

            public string FoundZip
            {
                get;
                set;
            }

            public double FoundLatitude
            {
                get;
                set;
            }

            public double FoundLongitude
            {
                get;
                set;
            }

            public bool IsAddressMatch
            {
                get;
                set;
            }

            public string ConfirmationCode
            {
                get;
                set;
            }

            public string LocationCode
            {
                get;
                set;
            }

            /// <summary>
            /// TaxedAmount is a double while SalesTaxRate is a float, and Migrate copies both with
            /// the same types.
            /// </summary>
            public double TaxedAmount
            {
                get;
                set;
            }

            public float SalesTaxRate
            {
                get;
                set;
            }

            public string MapMarkerLabel
            {
                get;
                set;
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Builds a DBVersion4 record from this one. When the title is null or empty, it is
            /// labelled 'Untitled', as a save without a title is, so later layouts never hold a
            /// blank title.
            /// </summary>
            public Interfaces.IRecordVersion Migrate()
            {
                // Copies every column one to one except Id, which is left at its default of 0 in
                // the new record. Title is the only value changed on the way.
                var result = new DBVersion4.Location() {
                    Title = (Title == null || Title.Length == 0 ? "Untitled" : Title),
                    IsAddressMatch = IsAddressMatch,
                    SearchLocation = SearchLocation,
                    SearchStreet = SearchStreet,
                    SearchCity = SearchCity,
                    SearchZip = SearchZip,
                    FoundStreet = FoundStreet,
                    FoundCity = FoundCity,
                    FoundZip = FoundZip,
                    FoundLocation = FoundLocation,
                    SalesTaxRate = SalesTaxRate,
                    LocationCode = LocationCode,
                    ConfirmationCode = ConfirmationCode,
                    SearchLatitude = SearchLatitude,
                    SearchLongitude = SearchLongitude,
                    FoundLatitude = FoundLatitude,
                    FoundLongitude = FoundLongitude,
                    TaxedAmount = TaxedAmount,
                    TimeStamp = TimeStamp,
                    RecordSource = RecordSource,
                    RecordState = RecordState,
                    MapMarkerLabel = MapMarkerLabel,
                };
                // The new record is only built here; nothing is read from or written to the
                // database.
                return result;
            }

            #endregion Public Methods
        }
    }

    /// <summary>
    /// Layout with Order and Version both 6. Its file sits in the folder derived from Android's
    /// database path, and its rows add three text columns to those of DBVersion3.
    /// </summary>
    public class DBVersion6 : Interfaces.IDBVersion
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
            // GetDatabasePath("DB") yields the databases folder followed by "/DB". Dropping "/DB"
            // and appending a slash gives that folder, so ".../databases/DB" becomes
            // ".../databases/". MainActivity.Instance must be set before Path or URI is read;
            // otherwise this getter throws.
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
            // For example, ".../databases/" + "Locations" + "." + "db3" gives
            // ".../databases/Locations.db3".
            get { return Path + Name + "." + Extension; }
        }

        public int Order
        {
            get { return 6; }
        }

        /// <summary>
        /// Equal to Order here, unlike DBVersion3, where Version is 0 while Order is 3.
        /// </summary>
        public int Version
        {
            get { return 6; }
        }

        public bool HasSchemaChanges
        {
            get { return true; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Same shortening as DBVersion3.ToString. A path with no "/Application/" segment is shown
        /// whole, as in "URI:.../databases/Locations.db3, VERSION:6, ORDER:6".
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
        /// Row class for this layout: the columns of DBVersion3.Location plus FoundJurisdiction,
        /// FoundCounty and Tribe.
        /// </summary>
        public class Location : Interfaces.IRecordVersion
        {
            #region Public Properties

            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int Id
            {
                get;
                set;
            }

            public VelraDor.Data.Location.LocationRecordState RecordState
            {
                get;
                set;
            }

            public VelraDor.Data.Location.LocationRecordSource RecordSource
            {
                get;
                set;
            }

            public DateTime TimeStamp
            {
                get;
                set;
            }

            public string Title
            {
                get;
                set;
            }

            public string SearchLocation
            {
                get;
                set;
            }

            public string SearchStreet
            {
                get;
                set;
            }

            public string SearchCity
            {
                get;
                set;
            }

            public string SearchZip
            {
                get;
                set;
            }

            public double SearchLatitude
            {
                get;
                set;
            }

            public double SearchLongitude
            {
                get;
                set;
            }

            public string FoundLocation
            {
                get;
                set;
            }

            public string FoundStreet
            {
                get;
                set;
            }

            public string FoundCity
            {
                get;
                set;
            }

            public string FoundZip
            {
                get;
                set;
            }

            public double FoundLatitude
            {
                get;
                set;
            }

            public double FoundLongitude
            {
                get;
                set;
            }

            /// <summary>
            /// DBVersion3.Location has no such column, so its Migrate never sets this one or
            /// FoundCounty.
            /// </summary>
            public string FoundJurisdiction
            {
                get;
                set;
            }

            public string FoundCounty
            {
                get;
                set;
            }

            public bool IsAddressMatch
            {
                get;
                set;
            }

            public string ConfirmationCode
            {
                get;
                set;
            }

            public string LocationCode
            {
                get;
                set;
            }

            public double TaxedAmount
            {
                get;
                set;
            }

            public float SalesTaxRate
            {
                get;
                set;
            }

            public string MapMarkerLabel
            {
                get;
                set;
            }

            /// <summary>
            /// Also absent from DBVersion3.Location, so no DBVersion3 row supplies a value for it.
            /// </summary>
            public string Tribe
            {
                get;
                set;
            }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// This is the newest layout, so it has no further step and returns null.
            /// </summary>
            public Interfaces.IRecordVersion Migrate()
            {
                return null;
            }

            #endregion Public Methods
        }
    }
}
