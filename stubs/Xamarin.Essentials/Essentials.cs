// Stand-in for the Xamarin.Essentials members the app calls (the package is served here only as a
// reference build that throws at run time). Geolocation answers from the stand-in device's position
// setting (VELRADOR_DEVICE_POSITION="latitude,longitude"; unset: no fix), FileSystem from its data
// folder (VELRADOR_DEVICE_DIR), and Share hands the file to the device's share sheet.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

	public class Location
	{
		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Timestamp = DateTimeOffset.UtcNow;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public DateTimeOffset Timestamp { get; set; }
		public bool IsFromMockProvider { get; set; }
	}

	public class GeolocationRequest
	{
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy;
			Timeout = timeout;
		}

		public GeolocationAccuracy DesiredAccuracy { get; set; }
		public TimeSpan Timeout { get; set; }
	}

	public class FeatureNotSupportedException : NotSupportedException
	{
		public FeatureNotSupportedException(string message) : base(message) { }
	}

	public class FeatureNotEnabledException : InvalidOperationException
	{
		public FeatureNotEnabledException(string message) : base(message) { }
	}

	public class PermissionException : UnauthorizedAccessException
	{
		public PermissionException(string message) : base(message) { }
	}

	public static class Geolocation
	{
		static (string Device, Location Fix) _LastKnown;

		// The last fix that GetLocationAsync obtained, as a device caches it (each device folder its own).
		public static Task<Location> GetLastKnownLocationAsync() =>
			Task.FromResult(_LastKnown.Device == Environment.GetEnvironmentVariable("VELRADOR_DEVICE_DIR") ? _LastKnown.Fix : null);

		// A fresh fix from the device's position setting; no setting means no fix.
		public static Task<Location> GetLocationAsync(GeolocationRequest request)
		{
			string setting = Environment.GetEnvironmentVariable("VELRADOR_DEVICE_POSITION");
			if (string.IsNullOrWhiteSpace(setting))
				return Task.FromResult<Location>(null);
			string[] parts = setting.Split(',');
			_LastKnown = (Environment.GetEnvironmentVariable("VELRADOR_DEVICE_DIR"), new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
			return Task.FromResult(_LastKnown.Fix);
		}
	}

	public static class FileSystem
	{
		public static string AppDataRoot
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("VELRADOR_DEVICE_DIR");
				if (string.IsNullOrEmpty(root))
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".velrador-device");
				return Path.Combine(root, "data");
			}
		}

		public static string CacheDirectory
		{
			get { return Directory.CreateDirectory(Path.Combine(AppDataRoot, "cache")).FullName; }
		}
	}

	public class ShareFile
	{
		public ShareFile(string fullPath)
		{
			FullPath = fullPath;
		}

		public string FullPath { get; }
	}

	public class ShareFileRequest
	{
		public string Title { get; set; }
		public ShareFile File { get; set; }
	}

	public static class Share
	{
		// The device's share sheet, which shows each request handed to it.
		public static event Action<ShareFileRequest> Requested;

		public static Task RequestAsync(ShareFileRequest request)
		{
			Requested?.Invoke(request);
			return Task.CompletedTask;
		}
	}
}
