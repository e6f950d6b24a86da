/*
 * Declares the platform device contract: OS, hardware and screen details, text measurement, and
 * two callback slots the platform invokes on orientation changes and back-button presses.
 * Orientations supplies the int values Portrait 1 and Landscape 2 for the int orientation members.
 */
using System;
using Xamarin.Forms;

namespace VelraDor.Interfaces
{
	// forwarder delegate declarations
	public delegate void OrientationChanged(int newOrientation);
	public delegate void BackButtonPressed();

	public static class Orientations
	{
		public const int Portrait = 1;
		public const int Landscape = 2;
	}

	/// <summary>
	/// Interface for IDevice
	/// </summary>
	public interface IDevice
	{
		#region IDevice Events
		/// <summary>
		/// These are settable delegate properties, not events, so assigning a handler replaces any
		/// earlier one instead of adding to it.
		/// </summary>
		OrientationChanged OnOrientationChanged { get; set; }
		BackButtonPressed OnBackButtonPressed { get; set; }
		#endregion

		#region IDevice Properties
		string OperatingSystem { get; }
		string SDKVersionNumber { get; }
		string OSVersionName { get; }
		string OSVersionRelease { get; }
		string BuildVersion { get; }
		string AppVersion { get; }

		string Brand { get; }
		string Manufacturer { get; }
		string Model { get; }

		string UserAgent { get; }

		bool IsEmulator { get; }

		Tuple<int, int> Resolution { get; }
		double Density { get; }
		double AspectRatio { get; }
		int ScreenWidthDIP { get; }
		int ScreenHeightDIP { get; }
		int CurrentScreenWidthDIP { get;  }
		int CurrentScreenHeightDIP { get;  }
		int Orientation { get; }

		Thickness SafeInsets { get; }
		#endregion

		#region IDevice Methods
		double CalculateHeight(string text, double fontSize);
		double CalculateWidth(string text, double fontSize);
		string ToInfoString();
		#endregion
	}
}
