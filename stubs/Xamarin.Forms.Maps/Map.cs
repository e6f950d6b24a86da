// Stand-in for Xamarin.Forms.Maps (not served by any registry here): a Map view that keeps its
// pins, map type, zoom and scroll flags and the region it was moved to, with the types it takes.
// There is no map renderer on this machine, so nothing is drawn.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
	public enum MapType { Street, Satellite, Hybrid }

	public enum PinType { Generic, Place, SavedPin, SearchResult }

	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}

	public struct Distance
	{
		Distance(double meters) { Meters = meters; }

		public double Meters { get; }

		public static Distance FromMeters(double meters) => new Distance(meters);
	}

	public class MapSpan
	{
		const double EarthCircumferenceMeters = 40075016.686;

		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = latitudeDegrees;
			LongitudeDegrees = longitudeDegrees;
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }

		// A radius around the centre: the span is the diameter in degrees, the longitude span widened
		// by the latitude's shrinking circles.
		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			double latitudeDegrees = 2 * radius.Meters / EarthCircumferenceMeters * 360.0;
			double longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180.0);
			return new MapSpan(center, latitudeDegrees, longitudeDegrees);
		}
	}

	public class Pin
	{
		public PinType Type { get; set; }
		public Position Position { get; set; }
		public string Label { get; set; }
		public string Address { get; set; }
	}

	public class Map : View
	{
		public MapType MapType { get; set; }
		public bool HasZoomEnabled { get; set; } = true;
		public bool HasScrollEnabled { get; set; } = true;
		public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
		public MapSpan VisibleRegion { get; private set; }

		public void MoveToRegion(MapSpan mapSpan)
		{
			VisibleRegion = mapSpan;
		}
	}
}
