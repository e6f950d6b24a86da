// Stand-in for the Xamarin.Forms Android platform's services (what Forms.Init installs on a device):
// Device.PlatformServices on the stand-in's main thread, Device.Info, the system styles, and the
// store that keeps Application.Properties in the app's data folder (files/PropertyStore.forms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XDevice = Xamarin.Forms.Device;

namespace StandIn
{
	public static partial class Forms
	{
		static bool _Init;
		static string _Properties;
		static Size _Screen = new Size(411.43, 891.43);

		// Screen density (pixels per DIP), for Device.Info.
		public static double Density { get; set; } = 2.625;

		// Raised by Application.Quit (the activity finishes).
		public static event Action QuitRequested;

		public static void Init(string appDataFolder)
		{
			MainThread.Start();
			_Properties = Path.Combine(appDataFolder, "files", "PropertyStore.forms");
			if (_Init) return;
			_Init = true;
			XDevice.PlatformServices = new Services();
			XDevice.Info = new Info();
			// The idiom is always Phone here, whereas Xamarin.Forms on Android picks Tablet for
			// screens that are wide enough.
			XDevice.SetIdiom(TargetIdiom.Phone);
			DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Services());
			DependencyService.RegisterSingleton<IDeserializer>(new Store());
			Registrar.RegisterAll(new[] { typeof(HandlerAttribute) });
		}

		class Info : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(_Screen.Width * Density, _Screen.Height * Density);
			public override Size ScaledScreenSize => _Screen;
			public override double ScalingFactor => Density;
		}

		class Tick : Ticker
		{
			Timer _Timer;
			protected override void EnableTimer() => _Timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 16, 16);
			protected override void DisableTimer() { _Timer?.Dispose(); _Timer = null; }
		}

		class Services : IPlatformServices, ISystemResourcesProvider
		{
			static readonly HashSet<Timer> _Timers = new HashSet<Timer>();

			public bool IsInvokeRequired => !MainThread.IsMainThread;
			public string RuntimePlatform => XDevice.Android;
			/// <summary>
			/// This is always Light, unlike Xamarin.Forms on Android, which follows the device's
			/// night-mode setting.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
			public Ticker CreateTicker() => new Tick();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
			public string GetHash(string input) => GetMD5Hash(input);
			public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
			public Color GetNamedColor(string name) => Color.Default;
			public void QuitApplication() => QuitRequested?.Invoke();
			/// <summary>
			/// GetStreamAsync, GetUserStoreForApplication and OpenUriAction throw here;
			/// Xamarin.Forms on Android downloads the stream, provides isolated storage and opens
			/// the URI in another app.
			/// </summary>
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
			public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
			public void OpenUriAction(Uri uri) => throw new NotSupportedException();

			// Android's sizes in DIP (sp at font scale 1).
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
			{
				switch (size)
				{
					case NamedSize.Micro: return 10;
					case NamedSize.Small: return 14;
					case NamedSize.Medium: return 17;
					case NamedSize.Large: return 22;
					case NamedSize.Body: return 16;
					case NamedSize.Header: return 96;
					case NamedSize.Title: return 24;
					case NamedSize.Subtitle: return 16;
					case NamedSize.Caption: return 12;
					default: return 14;
				}
			}

			// Repeats on the main thread while the callback returns true.
			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => MainThread.Post(() =>
				{
					if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
					else lock (_Timers) { _Timers.Remove(timer); timer.Dispose(); }
				}), null, Timeout.Infinite, Timeout.Infinite);
				lock (_Timers) _Timers.Add(timer);
				timer.Change(interval, Timeout.InfiniteTimeSpan);
			}

			// A plain text measure: about 0.55 em a character, 1.2 em a line, wrapped to the width.
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				// Sizes come only from the text's length and the font size, unlike Xamarin.Forms
				// on Android, which measures the native view. For example, a 14 DIP label of 10
				// characters asks for 10 x 14 x 0.55 = 77 wide by 14 x 1.2 = 16.8 high.
				string text; double size; double pad = 0;
				switch (view)
				{
					case Label l: text = l.Text ?? l.FormattedText?.ToString() ?? ""; size = l.FontSize; break;
					case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder ?? "" : e.Text; size = e.FontSize; pad = 20; break;
					case Button b: text = b.Text ?? ""; size = b.FontSize; pad = 24; break;
					case Switch _: return new SizeRequest(new Size(52, 32));
					default: return new SizeRequest(new Size(24, 24));
				}
				double w = text.Length * size * 0.55, line = size * 1.2, lines = 1;
				if (widthConstraint > pad && w + pad > widthConstraint) { lines = Math.Ceiling(w / (widthConstraint - pad)); w = widthConstraint - pad; }
				return new SizeRequest(new Size(w + pad, lines * line + pad), new Size(Math.Min(w, size) + pad, line + pad));
			}

			public IResourceDictionary GetSystemResources()
			{
				var dict = new ResourceDictionary();
				foreach (var (key, size) in new[] { (XDevice.Styles.TitleStyleKey, 24.0), (XDevice.Styles.SubtitleStyleKey, 16.0), (XDevice.Styles.BodyStyleKey, 14.0),
					(XDevice.Styles.CaptionStyleKey, 12.0), (XDevice.Styles.ListItemTextStyleKey, 16.0), (XDevice.Styles.ListItemDetailTextStyleKey, 14.0) })
					dict[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
				return dict;
			}
		}

		// Application.Properties as XML (DataContractSerializer of the dictionary: strings, bools, numbers).
		class Store : IDeserializer
		{
			static readonly DataContractSerializer _Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
			public Task<IDictionary<string, object>> DeserializePropertiesAsync()
			{
				IDictionary<string, object> result = null;
				try
				{
					if (File.Exists(_Properties))
						using (var stream = File.OpenRead(_Properties)) result = (IDictionary<string, object>)_Serializer.ReadObject(stream);
				}
				catch (Exception ex) { Xamarin.Forms.Internals.Log.Warning("Application.Properties", ex.Message); }
				return Task.FromResult(result);
			}

			public Task SerializePropertiesAsync(IDictionary<string, object> properties)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_Properties));
				using (var writer = XmlWriter.Create(_Properties + ".tmp", new XmlWriterSettings { Indent = true }))
					_Serializer.WriteObject(writer, new Dictionary<string, object>(properties));
				File.Move(_Properties + ".tmp", _Properties, true);
				return Task.CompletedTask;
			}
		}
	}
}
