/*
 * Declares platform file access: database, documents and cache locations, storage state and
 * permission checks, permission requests answered through the settable OnPermissionsResult
 * delegate, text saving, and redirects to device or app settings.
 */
using VelraDor.Models;

namespace VelraDor.Interfaces
{
	// forwarder delegate declarations
	public delegate void PermissionResult(PermissionResultArg e);

	public interface IFile
	{
		string Database { get; }
		string Documents { get; }
		string Cache { get; }

		PermissionResult OnPermissionsResult { get; set; }

		string SaveTextDocument(string filename, string text, out string error);

		bool IsEnabled();
		bool IsPermitted();
		bool IsRemovable();
		bool FileExists(string filename);

		void RequestPermission(string permission);
		void RedirectToDevice();
		void RedirectToAppSettings();

		void ClearTempCache();

		void SetGoogleAnalyticsNoBackup();

		string GetSaveFileLocationText(string filename);
	}
}
