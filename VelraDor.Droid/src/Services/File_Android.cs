/*
 * Implements the shared IFile service on Android. It exposes the database, public documents and
 * cache folders as paths ending in a slash, and saves text files into the documents folder,
 * announcing them to the media scanner. It also checks external storage state and the write
 * permission, requests that permission through MainActivity, opens system settings screens and
 * empties the cache in the background. Documents is recomputed on every read and may create a
 * folder, so each save, existence check and location text touches the file system. Permission
 * results reach callers through OnPermissionsResult, which is read at the moment MainActivity
 * reports back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;


//---   XAMARIN   ---//
using Xamarin.Essentials;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;

//---   INTERFACES   ---//
using VelraDor.Interfaces;


[assembly: Xamarin.Forms.Dependency(typeof(VelraDor.Droid.Services.File_Android))]
namespace VelraDor.Droid.Services
{
    public class File_Android : VelraDor.Interfaces.IFile
    {
		// FIELDS
		

		//  Constructor  //
		public File_Android()
        {
        }

		// PROPERTIES
		public string Database { get { return MainActivity.Instance.GetDatabasePath("DB").ToString().Replace("/DB", "") + "/"; } }
		/// <summary>
		/// Prefers the public Documents folder and creates it when missing. Only if that creation
		/// throws does it try Downloads the same way, and when both fail it returns an empty
		/// string, so Documents + filename is then just the file name.
		/// </summary>
		public string Documents 
		{
			get
			{ 
				string strDocumentsPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).ToString();
				if (System.IO.Directory.Exists(strDocumentsPath) == false)
				{
					try
					{
						System.IO.Directory.CreateDirectory(strDocumentsPath);
						return strDocumentsPath + "/";
					}
					catch (Exception ex1)
					{
						// The failure is only logged, and control falls through to the Downloads
						// attempt.
						App.Log(">>>>> Android.SaveAndLoad.SaveDirectory -> Failed Create External Storage/Documents Directory: " + ex1.Message.ToString());
					}
				}
				else
				{
					return strDocumentsPath + "/";
				}
				
				

				string strDownloadsPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();
				if (System.IO.Directory.Exists(strDownloadsPath) == false)
				{
					try
					{
						System.IO.Directory.CreateDirectory(strDownloadsPath);
						return strDownloadsPath + "/";
					}
					catch (Exception ex1)
					{
						App.Log(">>>>> Android.SaveAndLoad.SaveDirectory -> Failed Create External Storage/Downloads Directory: " + ex1.Message.ToString());
					}
				}
				else
				{
					return strDownloadsPath + "/";
				}

				

				// Reached only when Documents could not be created and Downloads was missing and
				// could not be created either.
				return "";
			}
		}
		/// <summary>
		/// The Xamarin.Essentials cache directory, which is also the folder that ClearTempCache
		/// empties and that the email attachment code writes into.
		/// </summary>
		public string Cache { get { return FileSystem.CacheDirectory; } }


		// METHODS
		//  PermissionResult  //
		public VelraDor.Interfaces.PermissionResult OnPermissionsResult { get; set; }


		//  SaveTextDocument  //
		public string SaveTextDocument(string filename, string text, out string error)
		{
			// Stays empty until the path is built, so a failure inside Documents produces an error
			// message with empty brackets.
			string strSaveFileLocation = "";
			// The error output starts empty and stays empty on a save where no earlier file
			// existed.
			error = "";

			try
			{
				// Construct full save path
				strSaveFileLocation = Documents + filename;

				App.Log(">>>>> Android.SaveAndLoad.SaveText() -> Document Save Location: " + strSaveFileLocation);
				

				// Overwrite if existing file exists.
				if (System.IO.File.Exists(strSaveFileLocation))
				{
					// Stays set to "File Exists" even when the overwrite then succeeds, so a
					// non-empty error alone does not mean the save failed.
					error = "File Exists";
					System.IO.File.Delete(strSaveFileLocation);
				}

				
				// Create the file, or overwrite if the file exists.
				System.IO.File.WriteAllText(strSaveFileLocation, text);			
				
				// Tell other applications that a new file has been creation or updated.
				//      The ScanFile method will add the file to the database or update
				//          the details if it is already there.
				MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { strSaveFileLocation }, 
					strSaveFileLocation.EndsWith("csv") ? new string[] { "text/csv" } : strSaveFileLocation.EndsWith("txt") ? new string[] { "text/plain" } : null, null);

				// On success this returns display text of the form "Save To <folder><name>", not
				// the bare path, and reads Documents once more.
				return GetSaveFileLocationText(filename);
			}
			catch (Exception ex1)
			{
				// A failure gives an empty return value and an error that names the attempted
				// path.
				error = "Save Failed [" + strSaveFileLocation + "] -> " + ex1.Message;
				App.Log(">>>>> Android.SaveAndLoad.SaveText -> Exception Thrown: " + ex1.Message); 
			}

			return "";
		}


		//  FileExists  //
		public bool FileExists(string filename)
        {
			// Checks only the documents folder as resolved at call time, which may be Downloads or
			// a bare file name when Documents could not be made.
			return System.IO.File.Exists(Documents + filename);
        }


		//  IsEnabled  //
		public bool IsEnabled()
        {
			// True only when external storage is mounted read-write; a read-only mount reports a
			// different state.
			return Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted;
        }


		//  IsPermitted  //
		public bool IsPermitted()
        {
			// Check for permisison updates.
			Android.Content.PM.Permission permission = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage);
			// Checks only the WRITE_EXTERNAL_STORAGE permission, against the application context.
			return permission == Android.Content.PM.Permission.Granted;
        }


		//  IsRemovable  //
		public bool IsRemovable()
        {
			return Android.OS.Environment.IsExternalStorageRemovable;
        }


		//  RequestPermission  //
		public void RequestPermission(string permission)
        {
			// Request the upddated permissions.
			//      This will fire when we have a positive result from
			//      our async check for permissions.
			if (MainActivity.Instance.OnStoragePermissionResult == null)
			{
				// The bridge delegate is installed once and reads OnPermissionsResult when the
				// result arrives, so a handler assigned after the first request is still called;
				// if no handler is set, the result is dropped.
				MainActivity.Instance.OnStoragePermissionResult = new MainActivity.PermissionResult(delegate (PermissionResultArg arg)
				{
					PermissionResult result = OnPermissionsResult;
					result?.Invoke(arg);
				});
			}


            // Request the permission opens a modal.  Let the
            //  modal operation fire the OnStoragePermissionResult
            //  to fire our resulting operational user code
            //  communicated through the OnStoragePermissionResult.			
            ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { permission }, (int)MainActivity.PermissionCallbackID.Storage);
        }


		// RedirectToDevice  //
		public void RedirectToDevice()
        {
			// https://stackoverflow.com/questions/31608653/how-do-i-open-the-permissions-manager-screen-from-my-app-in-lollipop-android-5
			Intent intentManageDevice = new Intent(Settings.ActionManageWriteSettings);
			// Opens the system screen for modifying system settings, scoped to this app through
			// the package: URI.
			intentManageDevice.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
			// Keeps the opened settings screen out of the recent-apps list.
			intentManageDevice.AddFlags(ActivityFlags.ExcludeFromRecents);
			MainActivity.Instance.StartActivity(intentManageDevice);
		}


		//  RedirectToAppSettings  //
		public void RedirectToAppSettings()
        {
			// https://stackoverflow.com/a/32436328
			Intent intentAndroidSettings = new Intent();
			intentAndroidSettings.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
			// Targets the Settings app's installed-app-details activity by explicit component
			// name, and the package: URI selects this app's page.
			intentAndroidSettings.SetComponent(new ComponentName("com.android.settings", "com.android.settings.applications.InstalledAppDetails"));
			intentAndroidSettings.AddFlags(ActivityFlags.ExcludeFromRecents);
			MainActivity.Instance.StartActivity(intentAndroidSettings);
		}


        //  ClearTempCache  //
        public void ClearTempCache()
        {
            // Make Async so we don't hold up anything
            System.Threading.Tasks.Task taskClearTempFiles = new System.Threading.Tasks.Task(delegate 
            {
                // Collects one line for each entry that fails to delete, and the loops continue
                // past each failure.
                string exceptions = "";


                // Local temp file storage.
                if (System.IO.Directory.Exists(Cache))
                {
                    // Files and subfolders are handled in separate passes, and subfolders are
                    // deleted recursively.
                    System.IO.DirectoryInfo cacheFolder = new System.IO.DirectoryInfo(Cache);

                    // Delete all files in the Cache Folder (Published)
                    foreach (System.IO.FileInfo file in cacheFolder.GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Java.Lang.Exception jle1)
                        {
                            exceptions += "\tFailed File Delete [" + file.FullName + "/] ->  " + jle1.Message.ToString() + System.Environment.NewLine;
                        }
                        catch (Exception ex1)
                        {
                            exceptions += "\tFailed File Delete [" + file.FullName + "/] ->  " + ex1.Message.ToString() + System.Environment.NewLine;
                        }
                    }

                    // Delete all Subdirectory Files in the Cache Folder (Published)
                    foreach (System.IO.DirectoryInfo subdir in cacheFolder.GetDirectories())
                    {
                        try
                        {
                            subdir.Delete(true);
                        }
                        catch (Java.Lang.Exception jle1)
                        {
                            exceptions += "\tFailed Directory Delete [" + subdir.FullName + "] ->  " + jle1.Message.ToString() + System.Environment.NewLine;
                        }
                        catch (Exception ex1)
                        {
                            exceptions += "\tFailed Directory Delete [" + subdir.FullName + "] ->  " + ex1.Message.ToString() + System.Environment.NewLine;
                        }
                    }


                    // Summarised as "Success" when nothing failed, or as the collected lines
                    // behind a prefix; the summary only goes to the log and nothing reaches the
                    // caller.
                    exceptions = exceptions.Length == 0 ? "Success" : "Completed With Errors -> " + exceptions + System.Environment.NewLine;
                }
                else
                {
                    // A missing cache folder is only reported in the log.
                    exceptions = "Directory Not Found [" + Cache + "]";
                }


                // Update Log
                App.Log(">>>>> Android.File_Android.ClearTempCache -> " + System.Environment.NewLine + exceptions);
            });


            // Kick it off and move on.
            taskClearTempFiles.Start();
        }



        //  SetGoogleAnalyticsNoBackup() //
        public void SetGoogleAnalyticsNoBackup()
        {
			// Android writes to Documents
			//      Alternate is to write to
			//      the cache folder.
        }


		//  GetSaveFileLocationText  //
		public string GetSaveFileLocationText(string filename)
        {
			// Reads Documents again, which may create the folder, and puts "Save To " in front of
			// the path.
			return "Save To " + Documents + filename;
        }
	}
}
