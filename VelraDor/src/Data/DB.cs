/*
 * Prepares the app's SQLite location database at launch, then serves reads and writes of Location
 * records from it. The constructor walks the registered versions in order and reads each existing
 * file's user_version stamp. It then checks the current file, migrates an older one forward step
 * by step, or creates a fresh current database when the scan finds nothing to check or migrate.
 * Migration restamps, moves or rebuilds files and re-inserts each record through its Migrate
 * conversion inside a transaction, and puts a renamed source back when the data-copy stage fails.
 * The constructor and the data methods share one static lock, and progress text builds up in two
 * static strings that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VelraDor.Interfaces;

using SQLite;

using Xamarin.Forms;

namespace VelraDor.Data
{
    /// <summary>
    /// Each new instance reruns the whole install-or-migrate check. The static version registry,
    /// lock and log strings are shared across instances, so a later instance starts with the log
    /// text earlier ones left.
    /// </summary>
    public class DB
    {
        //
        // CROSS PLATFORM INSTANCE ACCESS TO IDBVERSIONS - THIS ALLOWS XAMARIN FORMS (THIS CODE) 
        // TO INTERACT WITH XAMARIN FORMS PLATFORM SPECIFIC CLASSES
        //
        private static readonly IDBVersions _DBVersions = DependencyService.Get<IDBVersions>();


        //
        // DB ACCESS LOCK
        //
        private static readonly Object _Lock = new Object();


        //
        // ANALYTICS STRING STORAGE
        // 
        private static string _AnalyticsLog = "";


        //
        // DEVICE DEBUG LOG STRING STORAGE
        //
        private static string _DeviceDebugLog = "";
        /// <summary>
        /// Name under which the accumulated debug text is saved through App.FileService. Each save
        /// in the constructor passes the whole string gathered so far in the process, not just the
        /// latest entry.
        /// </summary>
        private static string _DeviceDebugLogFilename = "DatabaseInstallationDebug.txt";


        //
        // CONSTRUCTOR - EXECUTES ON EVERY APP LAUNCH
        //
        public DB()
        {
 

            // The lock covers the entire scan, so a data method on another thread cannot open the
            // database while it is being created, renamed or migrated. OnCreateDB, OnMigrateDB and
            // OnCurrentDB take no lock of their own and run under this one when called from here.
            lock (_Lock)
            {


                //global exec param
                int targetVersion = _DBVersions.Current.Version;

                // Orders run from 1 up to and including the current order, oldest first, so the
                // first existing file that matches a branch decides the path. Example: with
                // current order 3, orders 1, 2 and 3 are checked; if only the order-2 file exists
                // with a stamp below the target, order 1 is noted as missing and order 2 is
                // migrated.
                for (int intOrder = 1; intOrder < _DBVersions.Current.Order + 1; intOrder++)
                {

                    // GetVersion is called for every order in the range, so the registry must hold
                    // an entry for each order between 1 and the current one.
                    IDBVersion db = _DBVersions.GetVersion(intOrder);

                    // Assigned only inside the File.Exists branch, which is also the only place it
                    // is read.
                    int intDbVersion;

                    // Unlike most log entries, this one is appended whether or not debug mode is
                    // on.
                    _DeviceDebugLog += "SEARCHING FOR DATABASE-> " + db.ToString() + "\r\n";

                    //Database exists
                    if (File.Exists(db.URI))
                    {


                        // ReadWrite without Create opens only an existing file. The using block
                        // closes the connection before any later step copies, deletes or reopens
                        // the same path. The stamp is SQLite's user_version header integer, which
                        // is 0 when it was never set.
                        using(var sqldb = new SQLiteConnection(db.URI, SQLiteOpenFlags.ReadWrite, true))
                        {
                        
                            //expect DB if exists in uri, embedded res - testing bits
                            intDbVersion = sqldb.ExecuteScalar<int>("pragma user_version");

                        }


                        //current database
                        if (db.Version == intDbVersion && db.Order == _DBVersions.Current.Order)
                        {

                            // Reached when the file's stamp equals its registered version and the
                            // entry is the current order; such a file is only checked, never
                            // migrated.
                            if (App.IsDebugMode)
                                _DeviceDebugLog += "MATCHING DATABASE DISCOVERED->  " + db.ToString() + "\r\n";

                            // OnCurrentDB restamps the version and makes sure the location table
                            // exists; it returns false when opening, stamping or reading throws.
                            if (!OnCurrentDB(db))
                            {

                                // At this point _AnalyticsLog holds the message OnCurrentDB wrote
                                // in its catch.
                                Analytics.TrackException("Startup",
                                                         "Database Handler",
                                                         "Evaluate Current Database",
                                                         "Failure Evaluating -> " + db.ToString(),
                                                         "DB.Constructor -> OnCurrentDB",
                                                         _AnalyticsLog);

                                if (App.IsDebugMode)
                                {
                                    _DeviceDebugLog += "DATABASE FAILED EVALUATION-> " + db.ToString() + "\r\n";

                                    string strDebugError;

                                    // Debug text reaches a file only in debug mode; otherwise the
                                    // accumulated string stays in memory.
                                    App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                                     _DeviceDebugLog, 
                                                                     out strDebugError);
                                }
                               

                                // Returning here ends the constructor without attempting a fresh
                                // install, so a current file that fails evaluation is left as it
                                // is.
                                return;

                            }
                            else
                            {

                                if (App.IsDebugMode)
                                {
                                    _DeviceDebugLog += "DATABASE PASSED EVALUATION-> " + db.ToString() + "\r\n";

                                    string strDebugError;

                                    App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                                     _DeviceDebugLog, 
                                                                     out strDebugError);
                                }
                                    

                                // A passing current file ends the scan; later orders are not
                                // examined.
                                return;
                            }

                        }
                        else if (intDbVersion < targetVersion)
                        {

                            // Reached for an existing file whose stamp is below the current
                            // version. The stamp is compared with the current target, not with
                            // this entry's own Version, and OnMigrateDB starts from this order's
                            // registry entry rather than from the stamp just read. A file stamped
                            // at or above the target that is not the current order matches neither
                            // branch, so the loop moves on.
                            if (!OnMigrateDB(db))
                            {

                                // A failed migration also ends the constructor. No fresh database
                                // is created in its place, so the next construction repeats the
                                // scan against whatever files remain.
                                Analytics.TrackException("Startup",
                                                         "Database Handler",
                                                         "Migration Failure",
                                                         "",
                                                         "DB.Contructor -> OnMigrateDB",
                                                         _AnalyticsLog);


                                if (App.IsDebugMode)
                                {
                                    _DeviceDebugLog += "DATABASE MIGRATION FAILED!\r\n";

                                    string strDebugError;

                                    App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                                     _DeviceDebugLog, 
                                                                     out strDebugError);
                                }
                                    

                                return;

                            }
                            else
                            {

                                // On success the accumulated migration trail is reported as part
                                // of the event text.
                                Analytics.TrackEvent("Startup",
                                                     "Database Handler",
                                                     "Migration Success",
                                                     "Success -> " + _AnalyticsLog);


                                if (App.IsDebugMode)
                                {
                                    _DeviceDebugLog += "DATABASE MIGRATION PASSED!\r\n";

                                    string strDebugError;

                                    App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                                     _DeviceDebugLog, 
                                                                     out strDebugError);
                                }
                                    

                                 // After a successful migration the constructor returns without
                                 // examining later orders.
                                 return;

                            }

                        }

                    }
                    else
                    {

                        // A missing file for this order is only noted, and the loop continues with
                        // the next order.
                        if (App.IsDebugMode)
                            _DeviceDebugLog += "NO MATCHING DATABASE DISCOVERED-> " + db.ToString() + "\r\n";

                    }

                }

                //Database does not exist
                if (!OnCreateDB(_DBVersions.Current))
                {

                    // Reached when no order produced a return. Either no file existed, or every
                    // existing file was stamped at or above the target without being the current
                    // order. The fresh database goes to the current entry's URI.
                    Analytics.TrackException("Startup",
                                             "Database Handler",
                                             "New Install",
                                             "Failure-> " + _DBVersions.Current.ToString(),
                                             "DB.Constructor -> OnCreateDB",
                                             _AnalyticsLog);

                    if (App.IsDebugMode)
                    {
                        _DeviceDebugLog += "DATABASE INSTALLATION FAILED!\r\n";

                        string strDebugError;

                        App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                         _DeviceDebugLog, 
                                                         out strDebugError);
                    }
                        

                    // A failed install is reported, and nothing further is tried in this
                    // construction.
                    return;

                }

                // Success is reported only after OnCreateDB has confirmed the file exists on disk.
                Analytics.TrackEvent("Startup",
                                     "Database Handler",
                                     "New Install",
                                     "Success -> " + _DBVersions.Current.ToString());

                if (App.IsDebugMode)
                {
                    _DeviceDebugLog += "DATABASE INSTALLATION PASSED!\r\n";

                    string strDebugError;

                    App.FileService.SaveTextDocument(_DeviceDebugLogFilename, 
                                                     _DeviceDebugLog, 
                                                     out strDebugError);
                }
                    

            }

        }


        //
        // CREATE DB
        //
        public bool OnCreateDB(IDBVersion version)
        {
            // Creates the database file for the given version, stamps user_version and creates its
            // table. It returns false on any exception, or when no file exists afterwards. In
            // debug mode its text goes both to App.Log and to the device debug string.
            if (App.IsDebugMode)
            {
                App.Log(">>>>> Xamarin.DB.OnCreateDB() -> Installing Database: " + version.ToString());
                _DeviceDebugLog += "INSTALLING DATABASE-> " + version.ToString() + "\r\n";
            }

            try
            {
                //CREATE FORCES CONNECTION/CREATING DB FILE/CREATE TABLE
                using (var conn = new SQLiteConnection(version.URI, true))
                {
                    if (App.IsDebugMode)
                        _DeviceDebugLog += "\tDatabase-> Setting Internal Version-> " + version.Version + " \r\n";

                    // The stamp is written before the table is created. If CreateTable then
                    // throws, the file keeps the stamp but the method returns false.
                    conn.Execute("PRAGMA user_version = " + version.Version);
                    // CreateTable takes the record type from the version entry, so the table and
                    // its columns follow that type's mapping.
                    conn.CreateTable(version.RecordType);
                }
            }
            catch (Exception ex)
            {
                // _AnalyticsLog gathers the failure text that the constructor passes on with its
                // exception report.
                _AnalyticsLog += " Create Failed (" + version.ToString() + ") -> " + ex.Message;

                if (App.IsDebugMode)
                {
                    App.Log(">>>>> Xamarin.DB.OnCreateDB() Database Installation Failed (" + version.ToString() + ") -> " + ex.Message);
                    _DeviceDebugLog += "FAILED DATABASE INSTALLATION-> " + version.ToString() + " Reason-> " + ex.Message + "\r\n";
                }


                return false;

            }

            // Existence is checked again after the connection has closed, as a separate
            // confirmation that the open really produced a file at the URI.
            if (!File.Exists(version.URI))
            {

                _AnalyticsLog += "DB Installation AWOL-> " + version.ToString();

                if (App.IsDebugMode)
                {
                    App.Log(">>>>> Xamarin.DB.OnCreateDB() Database Installation Failed -> Database File AWOL -> " + version.ToString());
                    _DeviceDebugLog += "FAILED DATABASE INSTALLATION-> DATABASE FILE NONEXISTENT AFTER INSTALLATION OPERATION, " + version.ToString() + "\r\n";
                }


                return false;

            }
            else
            {

                // The success note is appended to the trail, and in debug mode the whole trail so
                // far is passed to App.Log just below.
                _AnalyticsLog += "Database Created -> " + version.ToString();

                if (App.IsDebugMode)
                {
                    App.Log(">>>>> Xamarin.DB.OnCreateDB() " + _AnalyticsLog);
                    _DeviceDebugLog += "DATABASE INSTALLATION PASSED-> " + version.ToString() + "\r\n";
                }

            }

            return true;

        }


        //
        // MIGRATE DB
        //
        public bool OnMigrateDB(IDBVersion source)
        {

            // Moves a database from the source entry's layout to the current one, one registry
            // order at a time, and returns true only when every step completes. Each step's path
            // depends on whether the URI and the schema change: restamp in place, move the file,
            // or build the target table and copy every record across through Migrate. This first
            // App.Log call runs whether or not debug mode is on.
            App.Log(">>>>> Xamarin.DB.OnMigrateDB() -> Initializing Migration");
            _DeviceDebugLog += "INITIALIZING DATABASE MIGRATION...\r\n";

            // Example: with source order 1 and current order 3, steps run for orders 2 and 3. When
            // the source is already the current order, the loop body never runs and the method
            // returns true.
            for (int targetVersionOrder = source.Order + 1; targetVersionOrder < _DBVersions.Current.Order + 1; targetVersionOrder++)
            {

                // strTempDB stays empty unless this step renames the source. Whether it is empty
                // later decides which file is read, which is deleted, and whether anything is
                // restored.
                string strTempDB = "";
                IDBVersion target = _DBVersions.GetVersion(targetVersionOrder);

                // Each step appends a bracketed header to the analytics trail, so a multi-step
                // migration reads as a sequence of step entries.
                _AnalyticsLog += "[" + source?.ToString() + " -> " + target.Order + "] => ";

                if (App.IsDebugMode)
                    _DeviceDebugLog += "\tMIGRATING DATABASE-> " + source.Name + ":" + source.LocationTableName + " to " + target.Name + ":" + target.LocationTableName + "\r\n";

                //same db name, source recorded schema change in versions
                if (source.URI == target.URI && target.HasSchemaChanges)
                {

                    //assumes target source path is not TEMPDB.BCP && version changed/schema changed, rename source database for access                    
                    
                    //in .netCore, must rely on embedded on manually located to rename in file system
                    //full-framework does support db->db migration bc of more open file access model this is workaround
                    
                    try
                    {
                        // Same file path with a schema change means the new table must be built
                        // where the old file sits, so the old file is first moved aside to a name
                        // in the same folder.
                        string strRenameDB = "TEMPDB." + source.Extension;

                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tURIS MATCH, BUT SCHEMAS DIFFER-> Renaming Source\r\n";

                        // The prefix is everything up to and including the last slash. Example: a
                        // source URI a/b/loc.x with Extension x gives a/b/TEMPDB.x; a URI with no
                        // slash gives just TEMPDB.x.
                        strTempDB = source.URI.Substring(0, source.URI.LastIndexOf("/") + 1) + strRenameDB;

                        // Copying with overwrite and then deleting acts as the rename, and
                        // overwrite replaces a TEMPDB file left by an earlier run.
                        File.Copy(source.URI, strTempDB, true);
                        // Once the source path is gone, the shared target path no longer exists,
                        // so the data-copy stage below creates a fresh file there.
                        File.Delete(source.URI);

                        _AnalyticsLog += "Renaming " + source.Name + "." + source.Extension + " -> " + strRenameDB + " ";

                        if (App.IsDebugMode)
                        {
                            _DeviceDebugLog += "\tDatabase-> Renaming Source [" + source.Name + "." + source.Extension + "] To [TEMPDB." + source.Extension + "]";
                            App.Log("     -> Renaming " + source.URI + " to TEMPDB." + source.Extension + " ");
                        }
                        

                    }
                    catch (Exception ex)
                    {

                        _AnalyticsLog += "Failed Source Rename " + source.Name + "." + source.Extension + " -> " + ex.Message + " ";

                        if (App.IsDebugMode)
                        {
                            App.Log("     -> Failed Source Rename " + source.URI + " to TEMPDB." + source.Extension + " " + ex.Message);
                            _DeviceDebugLog += "\tDatabase-> Renaming Source Failed-> " + ex.Message;
                        }
                            

                        // The method stops at the first failed step; steps completed earlier in
                        // the loop stay as they are.
                        return false;
                    }

                }
                else if (source.URI == target.URI && !target.HasSchemaChanges)
                {

                    if (App.IsDebugMode)
                        _DeviceDebugLog += "\tURIS & SCHEMA MATCH\r\n";

                    //no migration necessary, update db version stamp - no migrations checks for source too, could result in read write conn & deadlock
                    using (var conn = new SQLiteConnection(target.URI, true))
                    {
                        // The connection uses the default flags, which would also create a missing
                        // file; here the path is the source file itself.
                        conn.Execute("PRAGMA user_version = " + target.Version);
                    }


                    _AnalyticsLog += "Set " + target.Name + "." + target.Extension + " Version -> " + target.Version + " ";

                    if (App.IsDebugMode)
                    {
                        App.Log("     -> Updating Internal Version -> " + target.Version);
                        _DeviceDebugLog += "\tDATABASE-> Updating Internal Version-> " + target.Version + "\r\n";
                    }
                        

                    //skip ahead, loop until current
                    source = target;
                    // Carrying source forward makes the next pass start from the version just
                    // stamped.
                    target = _DBVersions.GetVersion(source.Order + 1);

                    // continue skips the table-building and record-copy stage that follows these
                    // branches.
                    continue;

                }
                else if (source.URI != target.URI && !target.HasSchemaChanges)
                {

                    //same BCP version
                    //no schema changes
                    //simply move file /w updated version stamp to existing uri of target
                    _AnalyticsLog += "Move Database - " + source.URI + " -> " + target.URI + " ";

                    if (App.IsDebugMode)
                    {
                        _DeviceDebugLog += "\tURIS DIFFER, BUT SCHEMAS MATCH. MOVING DATABASE\r\n";
                        App.Log("     -> Moving Database (" + source.URI + " -> " + target.URI + ")");
                    }


                    // The source is stamped with the target version before copying, so the copy at
                    // the target URI already carries the new stamp. The using block closes the
                    // file before File.Copy touches it.
                    using (var conn = new SQLiteConnection(source.URI, true))
                    {
                        //VERIFY VERSION STAMP IS CURRENT
                        conn.Execute("PRAGMA user_version = " + target.Version);

                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDatabase-> Setting Internal Version-> " + target.ToString() + " \r\n";
                    }

                    try
                    {
                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDatabase-> Copying From: " + source.URI + "\r\n\tCopying To: " + target.URI + "\r\n";
                        
                        // Overwrite is on, so an existing file at the target URI is replaced by
                        // the source copy.
                        File.Copy(source.URI, target.URI, true);
                    }
                    catch (Exception ex)
                    {
                        _AnalyticsLog += "Failed Copy Database -> " + ex.Message + " ";

                        if (App.IsDebugMode)
                        {
                            App.Log("     -> Failed Copy Database (" + source.URI + " -> " + target.URI + ") Exception: " + ex.Message);
                            _DeviceDebugLog += "FAILED COPYING DATABASE-> " + ex.Message + "\r\n";
                        }
                           

                        return false;
                    }

                    try
                    {
                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDatabase-> Deleting Original: " + source.URI + "\r\n";
                        
                        // The original is removed only after the copy succeeded; if this delete
                        // fails, both files remain and the method returns false.
                        File.Delete(source.URI);
                    }
                    catch (Exception ex)
                    {
                        _AnalyticsLog += "Failed Delete Database -> " + ex.Message + " ";

                        if (App.IsDebugMode)
                        {
                            App.Log("     -> Failed Delete Database (" + source.URI + ") Reason-> " + ex.Message);
                            _DeviceDebugLog += "FAILED DELETE DATABASE-> " + source.URI + " Reason-> " + ex.Message + "\r\n";
                        }
                           

                        return false;
                    }

                    //skip ahead, loop until current
                    source = target;
                    target = _DBVersions.GetVersion(source.Order + 1);

                    continue;

                }
                else
                {

                    // A different path with a changed schema needs no file work first, and the
                    // source is read in place below.
                    if (App.IsDebugMode) _DeviceDebugLog += "\tURIS & SCHEMAS BOTH DIFFER\r\n";

                }

                

                // Existence is sampled before opening because the Create flag would make the file;
                // the flag only decides whether a new destination is noted.
                var blnExists = File.Exists(target.URI);

                using (var conn = new SQLiteConnection(target.URI, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true))
                {

                    if (!blnExists)
                    {

                        _AnalyticsLog += "Created Destination DB -> " + target.ToString() + " ";

                        if (App.IsDebugMode)
                        {
                            App.Log("     -> Created Destination Database: " + target.ToString());
                            _DeviceDebugLog += "CREATING DESTINATION DATABASE-> " + target.ToString() + "\r\n";
                        }

                    }

                    // The destination stamp is written first, before the table check and the
                    // record copy.
                    conn.Execute("PRAGMA user_version = " + target.Version);

                    if (App.IsDebugMode)
                        _DeviceDebugLog += "\tDatabase-> Updating Internal Version " + target.Version + "\r\n";

                    try
                    {

                        // GetTableInfo returns the table's column list, so an empty list means the
                        // table does not exist. Only then is it created from the target's record
                        // type, which leaves an existing table and its rows untouched.
                        if (conn.GetTableInfo(target.LocationTableName) == null || 
                            conn.GetTableInfo(target.LocationTableName).Count == 0)
                        {

                            _AnalyticsLog += "Created Table -> " + target.LocationTableName + " ";

                            conn.CreateTable(target.RecordType);
                            
                            if (App.IsDebugMode)
                            {
                                App.Log("     -> Created Destination Table: " + target.LocationTableName);
                                _DeviceDebugLog += "\tCREATING DESTINATION TABLE-> " + target.LocationTableName + "\r\n";
                            }
                                


                        }

                    }
                    catch (Exception ex)
                    {

                        // This assignment replaces the analytics trail with just this message
                        // instead of appending to it.
                        _AnalyticsLog = "Create Table Failed (" + target.LocationTableName + ") -> " + ex.Message;

                        if (App.IsDebugMode)
                        {
                            App.Log("     -> Create Destination Table Failed - DB[" + target.LocationTableName
                                    + "] TABLE[" + target.LocationTableName
                                    + " ERROR " + ex.Message);

                            _DeviceDebugLog += "\tCREATING DESTINATION TABLE FAILED-> " + target.LocationTableName
                                               + " REASON-> " + ex.Message + "\r\n";
                        }
                           

                        // With strTempDB empty this call does nothing; otherwise the renamed
                        // source goes back to its path before false is returned.
                        _RestoreSource(strTempDB, source);
                        return false;

                    }

                }

                _AnalyticsLog += "Migrate - " + source.Name + "." + source.Extension + " V" + source.Version + " -> " + target.Name + "." + target.Extension + " V" + target.Version + ")";

                if (App.IsDebugMode)
                {
                    App.Log("     -> Migrating (" + source.ToString() + " -> " + target.ToString() + ")");
                    _DeviceDebugLog += "\tMIGRATE DATA-> " + source.Name + "." + source.Extension + " -> " + target.Name + "." + target.Extension;
                }

                // The destination is reopened with ReadWrite only; the block above has already
                // created the file if it was missing.
                using (var conndest = new SQLiteConnection(target.URI, SQLiteOpenFlags.ReadWrite, true))
                {

                    // Every insert for this step runs in one transaction, so a failure rolls back
                    // all rows from this step while the table created above stays.
                    conndest.BeginTransaction();

                    //source is original db != target uri & source not TEMPDB.BCP...ensures security and no accidental db delete, remove code path for TEMPDB possible & error prone - rename !!
                    using (var connsrc = new SQLiteConnection((strTempDB.Length > 0) ? strTempDB : source.URI, true))
                    {

                        // The source is read from the renamed copy when one was made, otherwise
                        // from its own path. An empty column list means the source table is
                        // absent, and the step fails before copying anything.
                        if (connsrc.GetTableInfo(source.LocationTableName) == null || 
                            connsrc.GetTableInfo(source.LocationTableName).Count == 0)
                        {

                            _AnalyticsLog += "Source Table Missing/Empty -> " + source.LocationTableName + " ";

                            if (App.IsDebugMode)
                            {
                                App.Log("     -> Migration Failure (" + source.LocationTableName + ") -> Source Table is Missing/Empty");
                                _DeviceDebugLog += "\tMIGRATE DATA FAILURE-> " + source.LocationTableName + "-> Source Table is Missing or Empty\r\n";
                            }
                               

                            _RestoreSource(strTempDB, source);
                            return false;

                        }
                        else
                        {

                            if (App.IsDebugMode)
                                _DeviceDebugLog += "\tSource Database Table -> [" + source.LocationTableName + "]\r\n";
                        }

                        // The mapping ties the source table's columns to the source record type,
                        // so the query below returns instances of that type as objects.
                        var mapSrc = connsrc.GetMapping(source.RecordType);

                        if (App.IsDebugMode)
                        {
                            for (int x = 0; x < mapSrc.Columns.Count(); x++)
                                _DeviceDebugLog += "\t\t-> [" + mapSrc.Columns[x].Name + "]-> PK: " + mapSrc.Columns[x].IsPK
                                    + " PK AUTOINT: " + mapSrc.Columns[x].IsAutoInc + System.Environment.NewLine;
                        }
                        

                        // All source rows are loaded into one list before any insert begins.
                        var SrcRecords = connsrc.Query(mapSrc, "SELECT * FROM '" + source.LocationTableName + "'");

                        if (App.IsDebugMode)
                        {
                            _DeviceDebugLog += "\tDatabase-> [" + source.LocationTableName + "] Migrating "
                                               + SrcRecords.Count() + " Records:\r\n";

                            for (int x = 0; x < SrcRecords.Count(); x++)
                                _DeviceDebugLog += "\t\t-> Record " + x + "-> "
                                                   + SrcRecords[x].ToString() + System.Environment.NewLine;
                        }
                            

                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDestination Database-> [" + target.LocationTableName
                                               + "] Field Info:\r\n";

                        var mapDest = conndest.GetMapping(target.RecordType);

                        if (App.IsDebugMode)
                        {
                            for (int x = 0; x < mapDest.Columns.Count(); x++)
                                _DeviceDebugLog += "\t\t-> [" + mapDest.Columns[x].Name + "]-> PK: " + mapDest.Columns[x].IsPK
                                    + " PK AUTOINT: " + mapDest.Columns[x].IsAutoInc + System.Environment.NewLine;
                        }
                            
                        // With no source rows, intLastRecord is -1, the loop body never runs, and
                        // the empty transaction is committed.
                        int intLastRecord = SrcRecords.Count() - 1;
                        int intRecordsMigrated = 0;
                        int intRecordsToMigrate = SrcRecords.Count();

                        for (int x = 0; x < intRecordsToMigrate; x++)
                        {

                            try
                            {

                                // The cast requires the source record type to implement
                                // IRecordVersion; if it does not, the cast throws and is handled
                                // like a failed insert.
                                IRecordVersion obj = (IRecordVersion)SrcRecords[x];

                                // Migrate turns one source record into an object for the target
                                // table, and Insert maps it by the runtime type of that returned
                                // object.
                                conndest.Insert(obj.Migrate());
                                intRecordsMigrated++;

                            }
                            catch (Exception ex)
                            {

                                // Rollback discards every row inserted in this step, then a
                                // renamed source is put back so the old file is intact.
                                conndest.Rollback();

                                _AnalyticsLog += "Record Failed Migration -> '" + source.LocationTableName + "' Table, Row " + x + " -> " + ex.Message;

                                if (App.IsDebugMode)
                                {
                                    App.Log("     -> Record Failed Migration -> Row " + x + " -> " + ex.Message);
                                    _DeviceDebugLog += "\tRecord Failed Migration-> " + source.LocationTableName + ", Record " + x
                                                       + "-> Reason-> " + ex.Message + "\r\n";
                                }
                                    

                                _RestoreSource(strTempDB, source);
                                return false;

                            }


                            //TEST FOR FINAL ITERATION RESULTS
                            if (x == intLastRecord && intRecordsMigrated != intRecordsToMigrate)
                            {

                                // On the last row, the number of successful inserts is compared
                                // with the number of rows read; a mismatch rolls back and restores
                                // just like an insert failure.
                                conndest.Rollback();

                                if (App.IsDebugMode)
                                {
                                    App.Log("     -> Expected Rows Migrated (" + intRecordsToMigrate + ") Does Not Match Actual Rows Migrated (" + intRecordsMigrated + ") ");
                                    _DeviceDebugLog += "\tDATA MIGRATION FAILED-> RECORDS TO MIGRATE [" + intRecordsToMigrate
                                                       + "] DID NOT MATCH RECORDS MIGRATED [" + intRecordsMigrated + "]\r\n";
                                }
                                    

                                _RestoreSource(strTempDB, source);
                                return false;

                            }

                        }

                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDATA MIGRATION PASSED, COMMITTING -> [" + SrcRecords.Count() + "] MIGRATED RECORDS\r\n";

                        // The commit comes before the source file is removed, so the data is in
                        // the target before its other copy is deleted.
                        conndest.Commit();


                        // The file to delete is the renamed copy if one was made, otherwise the
                        // source path. In the same-URI case this keeps the freshly built target at
                        // that path from being deleted.
                        string strDB = (strTempDB.Length > 0) ? strTempDB : source.URI;


                        try
                        {

                            if (App.IsDebugMode)
                                _DeviceDebugLog += "\tDELETING SOURCE DATABASE-> " + strDB + "\r\n";
                            
                            File.Delete(strDB);

                            // Existence is rechecked after Delete as a separate confirmation that
                            // the file is really gone.
                            if (File.Exists(strDB))
                            {

                                // The message shows the folder of strDB followed by a TEMPDB
                                // label, whether or not a rename happened, and it replaces the
                                // trail rather than appending.
                                _AnalyticsLog = "Failed DB Delete -> " + strDB.Substring(0, strDB.LastIndexOf("/") + 1) + "(Renamed TEMPDB." + source.Extension + ")";

                                if (App.IsDebugMode)
                                {
                                    App.Log("     -> Failed Database Delete - Exists on disk after delete operation ");
                                    _DeviceDebugLog += "\tDatabase-> Source Database Exists On Disk After Delete Operation-> " + strDB.Substring(0, strDB.LastIndexOf("/") + 1)
                                                       + "[TEMPDB." + source.Extension + "]\r\n";
                                }
                                   


                                return false;
                            }

                        }
                        catch (Exception ex)
                        {

                            _AnalyticsLog = "Failed DB Delete (" + source.ToString() + ") -> " + ex.Message;

                            if (App.IsDebugMode)
                            {
                                App.Log("     -> Failed Database Delete - " + ex.Message);
                                _DeviceDebugLog += "\tSource Database Failed Delete-> " + strDB.Substring(0, strDB.LastIndexOf("/") + 1)
                                                   + "TEMPDB." + source.Extension + ", Reason-> " + ex.Message + "\r\n";
                            }
                                

                            return false;

                        }

                    }

                }

                //Proceed With Next Migration, repoint source/target derived vars
                source = target;
                // The step's target becomes the next source, so the next order migrates from the
                // version just built.
                target = _DBVersions.GetVersion(source.Order + 1);

            }

            // Reached only when every step from the source order to the current one has completed.
            return true;

        }


        //
        // RESTORE SOURCE - A STEP THAT FAILS AFTER RENAMING ITS SOURCE PUTS THE RENAMED COPY BACK AT
        // THE SOURCE PATH, SO THE NEXT LAUNCH FINDS THE OLD VERSION AND ITS DATA AGAIN
        //
        private static void _RestoreSource(string strTempDB, IDBVersion source)
        {
            // An empty path means this step made no renamed copy, so there is nothing to put back.
            if (strTempDB.Length == 0) return;

            // Copying with overwrite and then deleting moves the copy back; an exception from
            // either call is not caught here.
            File.Copy(strTempDB, source.URI, true);
            File.Delete(strTempDB);
        }


        //
        // EVAL CURRENT DB
        //
        public bool OnCurrentDB(IDBVersion version)
        {

            // Checks the already-current database by restamping its version, then creating the
            // location table if it is absent or reading its rows to count them. It returns false
            // only when opening, stamping or reading throws; a failed table creation is logged,
            // but the method still returns true.
            if (App.IsDebugMode)
            {

                _DeviceDebugLog += "EVALUATING DATABASE-> " + version.ToString() + "\r\n";
                App.Log(">>>>> Xamarin.DB.OnCurrentDB() -> Database Current -> " + version.ToString());

            }


            try
            {

                // ReadWrite with Create would also create the file, though the constructor calls
                // this only after finding the file on disk.
                using (var conn = new SQLiteConnection(version.URI, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true))
                {

                    // The constructor calls this only when the file's stamp already equals
                    // version.Version, so this rewrite leaves the value unchanged.
                    conn.Execute("PRAGMA user_version = " + version.Version);

                    if (App.IsDebugMode)
                        _DeviceDebugLog += "\tDATABASE-> Setting Internal Version Stamp-> " + version.Version + "\r\n";
                    

                    if (conn.GetTableInfo(version.LocationTableName) == null ||
                        conn.GetTableInfo(version.LocationTableName).Count == 0)
                    {

                        if (App.IsDebugMode)
                        {
                            App.Log(">>>>> Xamarin.DB.OnCurrentDB() Location Table Absent, Creating -> " + version.LocationTableName);
                            _DeviceDebugLog += "\tDATABASE-> Location Table Absent, Generating Table [" + version.LocationTableName + "]\r\n";
                        }


                        // This inner catch handles only CreateTable, so its failure never reaches
                        // the outer catch and the method still returns true.
                        try
                        {
                            conn.CreateTable(version.RecordType);
                        }
                        catch (Exception ex)
                        {

                            if (App.IsDebugMode)
                                _DeviceDebugLog += "\tDATABASE-> Location Table Creation Failed-> ["
                                    + version.LocationTableName + "] REASON-> "
                                    + ex.Message.ToString() + "\r\n";

                        }

                    }
                    else
                    {

                        // Table<Location>() reads by the Location type's own mapping, not the
                        // version's RecordType. Any read error goes to the outer catch and returns
                        // false.
                        List<Location> lstLocation = conn.Table<Location>().ToList();

                        if (App.IsDebugMode)
                            _DeviceDebugLog += "\tDATABASE-> Location Table Discovered ["
                                + version.LocationTableName + "] Containing "
                                + lstLocation.Count + " Records\r\n";

                    }


                }


            }
            catch (Exception ex)
            {

                // The analytics trail is replaced by this message, which the constructor then
                // sends with its exception report.
                _AnalyticsLog = "Current Version Failed Evaluation (" + version.ToString() + ") -> " + ex.Message;

                if (App.IsDebugMode)
                {
                    App.Log(">>>>> Xamarin.DB.OnCurrentDB() Error Evaluating Database (" + version.ToString() + ") -> " + ex.Message);
                    _DeviceDebugLog += "DATABASE FAILED EVALUATION-> " + version.ToString() + "\r\n";
                }
                    

                return false;

            }


            return true;

        }
        

        //
        // GET LOCATIONS
        //
        public IEnumerable<Location> GetLocations()
        {
            // Returns every stored Location, newest first. When the table is missing it is created
            // first, so an empty list comes back instead of a query error.
            lock (_Lock)
            {

                // The current registry entry supplies the path, the table name to test and the
                // record type used to create the table.
                IDBVersion def = _DBVersions.Current;

                using (var conn = new SQLiteConnection(def.URI, true))
                {

                    if (conn.GetTableInfo(def.LocationTableName) == null || conn.GetTableInfo(def.LocationTableName).Count == 0)
                        conn.CreateTable(def.RecordType);

                    List<Location> lstLocations = conn.Table<Location>().ToList();

                    // Example: stamps 10:00, 12:00 and 11:00 come back as 12:00, 11:00, 10:00.
                    // List.Sort is not stable, so rows with equal stamps may come back in any
                    // order.
                    lstLocations.Sort(delegate(Location x, Location y)
                                      {
                                          
                                          if (x.TimeStamp == y.TimeStamp) return 0;
                                          else if (x.TimeStamp > y.TimeStamp) return -1;
                                          else return 1;

                                      });

                    // The list is returned as the using block closes the connection, so the caller
                    // holds plain objects with no database left open.
                    return lstLocations;

                }

            }

        }


        //
        // GET LOCATION BY ID
        //
        public Location GetLocation(int id)
        {
            // Looks up one Location by Id in the current database, returning the default value
            // when no row matches.
            lock (_Lock)
            {

                using (var conn = new SQLiteConnection(_DBVersions.Current.URI, true))
                {

                    if (conn.GetTableInfo(_DBVersions.Current.LocationTableName) != null
                        && conn.GetTableInfo(_DBVersions.Current.LocationTableName).Count > 0)
                    {                    

                        return conn.Table<Location>().FirstOrDefault(x => x.Id == id);

                    }
                    else
                    {

                        // This creates the table from the Location type rather than from the
                        // version's RecordType.
                        conn.CreateTable<Location>();
                        // A table created just above is empty, so this lookup returns the default
                        // value.
                        return conn.Table<Location>().FirstOrDefault(x => x.Id == id);

                    }

                }

            }

        }


        //
        // GET LOCATION BY DATETIME
        //
        public Location GetLocation(DateTime datetime)
        {

            // Returns the first Location whose TimeStamp equals the given value exactly, or the
            // default when none does. Because these connections store DateTime values as ticks, a
            // match must agree to the tick.
            lock (_Lock)
            {

                using (var conn = new SQLiteConnection(_DBVersions.Current.URI, true))
                {

                    return conn.Table<Location>()
                                .FirstOrDefault(x => x.TimeStamp == datetime);

                }

            }

        }


        //
        // SAVE LOCATION
        //
        public int SaveLocation(Location location)
        {
            // Each write opens its own short-lived connection to the current URI under the shared
            // lock, so writes cannot overlap the launch-time migration or each other.
            lock (_Lock)
            {

                // Update matches the row by the Location type's primary key, so a record that is
                // not New but has no stored row updates nothing and returns 0.
                using (var conn = new SQLiteConnection(_DBVersions.Current.URI, true))
                {

                    // A New RecordSource is treated as a new record and inserted; any other value
                    // updates by primary key. Both calls return the affected-row count.
                    return (location.RecordSource == Location.LocationRecordSource.New) ? conn.Insert(location) : conn.Update(location);

                }

            }

        }


        //
        // DELETE LOCATION
        //
        public int DeleteLocation(Location location)
        {
            // Deletes by the primary key of the passed object; the result is the number of rows
            // removed, 0 when no row has that key.
            lock (_Lock)
            {

                using (var conn = new SQLiteConnection(_DBVersions.Current.URI, true))
                {

                    return conn.Delete(location);

                }

            }

        }

    }

}
