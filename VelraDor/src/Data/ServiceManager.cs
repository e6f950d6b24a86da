/*
 * Keeps a device's status-service state in static members and in the app's persisted
 * Application.Current.Properties dictionary. Startup reads or creates a stored random service ID
 * and a device description string, then calls the status endpoint. It parses the XML reply into
 * the current alert, the current action and a list of event alerts, and shows any event texts in
 * one popup. SendData reports usage events to the same endpoint without waiting for the reply.
 * Settings getters store their default on first read, and network or parse failures are logged and
 * swallowed so the app keeps working offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using ModernHttpClient;
using Xamarin.Forms;

namespace VelraDor.Data
{
	public class ServiceManager
	{
		#region AppServices Properties
		/// <summary>
		/// Set from the last ServiceAlert element of a Startup reply, so a later element replaces
		/// an earlier one; a reply without one leaves the earlier value in place.
		/// </summary>
		public static ServiceAlert? CurrentServiceAlert = null;
		public static ServiceAction? CurrentServiceAction = null;
		/// <summary>
		/// Null until a Startup reply is parsed; each parse starts a new list that holds only that
		/// reply's event elements.
		/// </summary>
		public static List<ServiceAlert> ServiceAlerts = null;
		/// <summary>
		/// Joins each alert's Text with newlines, so two events "A" and "B" give "A\nB"; with no
		/// list the result is empty.
		/// </summary>
		public static string CombinedAlertText { get { return ServiceAlerts == null ? "" : String.Join("\n", from a in ServiceAlerts select a.Text); } }
		#endregion

		private ServiceManager()
		{
		}

		#region AppServices Device Identifiers
		/// <summary>
		/// Creates the ID lazily. The key is first added with null so the indexer read cannot fail,
		/// and a null or empty value triggers generation. Once stored, the same ID comes back on
		/// every later read.
		/// </summary>
		public static string ServiceID { get
			{
				if (!Application.Current.Properties.ContainsKey("ServiceID"))
				{
					Application.Current.Properties.Add("ServiceID", null);
				}

				if (Application.Current.Properties["ServiceID"] == null || Application.Current.Properties["ServiceID"].ToString().Length == 0)
				{
					_GenerateServiceID();
				}

				return Application.Current.Properties["ServiceID"].ToString();
			}
		}

		/// <summary>
		/// Same lazy pattern as ServiceID; reading it generates and stores the description, which
		/// is why Startup reads IsInstall first.
		/// </summary>
		public static string DeviceProperties
		{
			get
			{
				if (!Application.Current.Properties.ContainsKey("DeviceProperties"))
				{
					Application.Current.Properties.Add("DeviceProperties", null);
				}

				if (Application.Current.Properties["DeviceProperties"] == null || Application.Current.Properties["DeviceProperties"].ToString().Length == 0)
				{
					_GenerateDeviceProperties();
				}

				return Application.Current.Properties["DeviceProperties"].ToString();
			}
		}
		#endregion

		#region AppServices Settings
		/// <summary>
		/// The getter adds the default true on first read, so the key exists from then on;
		/// Convert.ToBoolean accepts either the stored bool or a string such as "True".
		/// </summary>
		public static Boolean ServiceAlertsEnabled
		{
			get
			{
				if (!Application.Current.Properties.ContainsKey("ServiceAlertsEnabledProperty"))
				{
					Application.Current.Properties.Add("ServiceAlertsEnabledProperty", true);
				}
				return Convert.ToBoolean(Application.Current.Properties["ServiceAlertsEnabledProperty"]);
			}
			// Adds the key when it is missing and overwrites it otherwise, because Add on an
			// existing key throws.
			set
			{
				if (!Application.Current.Properties.ContainsKey("ServiceAlertsEnabledProperty"))
				{
					Application.Current.Properties.Add("ServiceAlertsEnabledProperty", value);
				}
				else
				{
					Application.Current.Properties["ServiceAlertsEnabledProperty"] = value;
				}
			}
		}

		/// <summary>
		/// Defaults to true on first read; in this class only RunCommand changes it.
		/// </summary>
		public static bool MapEnabled
		{
			get
			{
				if (!Application.Current.Properties.ContainsKey("MapEnabled"))
				{
					Application.Current.Properties.Add("MapEnabled", true);
				}
				return Convert.ToBoolean(Application.Current.Properties["MapEnabled"]);
			}
			set
			{
				if (!Application.Current.Properties.ContainsKey("MapEnabled"))
				{
					Application.Current.Properties.Add("MapEnabled", value);
				}
				else
				{
					Application.Current.Properties["MapEnabled"] = value;
				}
			}
		}


		/// <summary>
		/// Defaults to "Map Offline" the first time it is read, and that default is stored.
		/// </summary>
		public static string MapDisabledLabel
		{
			get
			{
				if (!Application.Current.Properties.ContainsKey("MapDisabledLabel"))
				{
					Application.Current.Properties.Add("MapDisabledLabel", "Map Offline");
				}
				return Application.Current.Properties["MapDisabledLabel"].ToString();
			}
			set
			{
				if (!Application.Current.Properties.ContainsKey("MapDisabledLabel"))
				{
					Application.Current.Properties.Add("MapDisabledLabel", value);
				}
				else
				{
					Application.Current.Properties["MapDisabledLabel"] = value;
				}
			}
		}
		#endregion

		#region AppServices Service Methods
		/// <summary>
		/// Can be overridden through the VELRADOR_STATUS_ENDPOINT environment variable. Every
		/// request appends a query that starts with "?", so the value must not carry a query string
		/// of its own.
		/// </summary>
		static string _Endpoint = Environment.GetEnvironmentVariable("VELRADOR_STATUS_ENDPOINT") ?? "https://webgis.agency.example/WebAPI/Status.aspx";
		private static readonly TimeSpan _EndpointTimeout = new TimeSpan(0, 1, 0);

		/// <summary>
		/// Starts up the static ServiceManager, which requests service alerts and actions from the status endpoint.
		/// </summary>
		public static async void Startup()
		{
			// Both the app-wide switch and the stored user setting must be on; otherwise no
			// request is sent and no alert state changes.
			if (!App.ServiceAlertsEndpointEnabled || !ServiceAlertsEnabled)
			{
				return;
			}
			try
			{
				// IsInstall is read before DeviceProperties because that getter generates and
				// stores the description. Read afterwards, IsInstall would be false and the Device
				// parameter would never be sent.
				bool isInstall = IsInstall;
				string sid = ServiceID;
				string properties = DeviceProperties;

				try
				{
					App.Log(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: " + sid + ")");
					// On first install the pipe-separated device description, such as
					// "A|Phone|28|9|2.625|1080x1920|Maker|Model", is appended.
					string endpointUri = _Endpoint + "?Action=Startup&ID=" + WebUtility.UrlEncode(sid);
					if (isInstall)
					{
						endpointUri += "&Device=" + properties;
					}

					var httpClient = new HttpClient(new NativeMessageHandler());
					httpClient.DefaultRequestHeaders.Add("Accept", "application/xml");
					// Each request gets a fresh client with a 20-second limit; a timeout surfaces
					// as a cancellation and is handled by the OperationCanceledException handler
					// below.
					httpClient.Timeout = TimeSpan.FromSeconds(20);

					var response = await httpClient.GetAsync(endpointUri);

					// A non-success status is logged and leaves all alert state as it was.
					if (!response.IsSuccessStatusCode)
					{
						App.Log(string.Format(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: {0} FAILED: {1} {2}", sid, response.StatusCode, response.ReasonPhrase));
						return;
					}
					App.Log(string.Format(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: {0} SUCCEEDED: {1} {2}", sid, response.StatusCode, response.ReasonPhrase));

					try
					{
						string responseXml = await response.Content.ReadAsStringAsync();
						if (responseXml == "") return; // nothing doing

						XElement root = XDocument.Parse(responseXml).Root; // root = <message>
						// The root is kept only if it is named message; a different root or a
						// missing status child ends processing before ServiceAlerts is replaced.
						XElement docRoot = root.Document.Element("message"); if (docRoot == null) return;
						XElement status = docRoot.Element("status");	if (status == null) return;
						// status = <status>

						ServiceAlerts = new List<ServiceAlert>();
						// Child elements are handled by name. ServiceAlert sets the current alert,
						// ServiceAction sets the current action with an optional nested alert,
						// event adds a text-only alert to the list, and other names are skipped. A
						// missing attribute makes .Value throw, and Override text other than true
						// or false makes Convert.ToBoolean throw; the parse handler below logs
						// either case.
						foreach (XElement element in status.Elements())
						{
							if (element.Name == "ServiceAlert")
							{
								string title = element.Attribute("Title").Value;
								string text = element.Attribute("Text").Value;
								string page = element.Attribute("Page").Value;
								bool isOverride = Convert.ToBoolean(element.Attribute("Override").Value);
								CurrentServiceAlert = new ServiceAlert(text, title, page, isOverride);
							}
							else if (element.Name == "ServiceAction")
							{
								string command = element.Attribute("Command").Value;
								if (element.Element("ServiceAlert") != null)
								{
									string as_title = element.Element("ServiceAlert").Attribute("Title").Value;
									string as_text = element.Element("ServiceAlert").Attribute("Text").Value;
									string as_page = element.Element("ServiceAlert").Attribute("Page").Value;
									bool as_isOverride = Convert.ToBoolean(element.Element("ServiceAlert").Attribute("Override").Value);
									CurrentServiceAction = new ServiceAction(command, new ServiceAlert(as_text, as_title, as_page, as_isOverride));
								}
								else
								{
									CurrentServiceAction = new ServiceAction(command);
								}
							}
							else if(element.Name == "event")
							{
								string alertText = element.Value;
								// The null title, page and override fall back to the constructor
								// defaults: "Service Alert", the home page title and false.
								ServiceAlert a = new ServiceAlert(alertText, null, null, null);
								ServiceAlerts.Add(a);
							}
						} // foreach
						// Only event elements raise the popup; ServiceAlert and ServiceAction
						// results are only stored.
						if(ServiceAlerts?.Count > 0)
						{
							await App.Popup.Show("Service Alerts", CombinedAlertText, null, null, "Ok");
						}
						return;
					}
					catch (Exception parse)
					{
						App.Log(">>>>> Xamarin.ServiceAlerts.Startup() -> Parse Response Exception Thrown  " + parse.Message + ", Response: " + response?.ToString());
						// Track Event - Could not parse response.
						Analytics.TrackException("Service", "Service Manager", "Startup Failure", "Response -> " + response?.ToString() + " -> " + parse.Message, "ServiceManager.Startup -> Parse Response", parse.StackTrace);
						return; // nothing doing 
					}
				}
				catch (OperationCanceledException)
				{
					// Cancellation, including a client timeout, is only logged and not tracked.
					App.Log(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: " + sid + ") -> Operation Cancelled");
				}
				catch (Exception ex)
				{
					// Any other request failure is logged and tracked, then swallowed so Startup
					// does not throw to its caller.
					App.Log(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: " + sid + ") -> Unexpected Exception Thrown -> " + ex.Message);
					// Track Event - Could not call service host
					Analytics.TrackException("Service", "Service Manager", "Startup Failure", ex);
					return; // nothing doing // swallow any other exception --> offline doesn't require service availability
				}
			}
			catch (OperationCanceledException)
			{
				// This outer handler covers failures in the setup reads before the request, such
				// as generating the ID or the device description.
				App.Log(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: " + ServiceID + ") -> Operation Cancelled");
			}
			catch (Exception ex)
			{
				App.Log(">>>>> Xamarin.ServiceAlerts.Call(ServiceID: " + ServiceID + ") Failed -> " + ex.Message);
				Analytics.TrackException("Service", "Service Manager", "Static  Failure", ex);
			}
		}

		/// <summary>
		/// True while no device description is stored, that is, before the first DeviceProperties
		/// read or after the value is set to null or empty.
		/// </summary>
		public static bool IsInstall => !Application.Current.Properties.ContainsKey("DeviceProperties") || Application.Current.Properties["DeviceProperties"] == null ||
			Application.Current.Properties["DeviceProperties"].ToString().Length == 0;

		/// <summary>
		/// Sends a usage statistic event to the back end as a GET to minimize impact to the client
		/// side.
		/// </summary>
		/// <param name="eventLocation">The location from which the event was sent.</param>
		/// <param name="eventData">The event data.</param>
		public static async void SendData(string eventLocation, string eventData)
		{
			// Unlike Startup, this checks only the app-wide switch and ignores the user's
			// ServiceAlertsEnabled setting.
			if (!App.ServiceAlertsEndpointEnabled)
			{
				return;
			}
			try
			{
				// StartNew with an async lambda yields a task of a task. Awaiting it waits only
				// until the lambda reaches its first await, so the request finishes in the
				// background and its errors go to the inner handlers.
				await Task.Factory.StartNew(async () =>
				{
					try
					{
						App.Log(">>>>> Xamarin.ServiceAlerts.SendData(ServiceID: " + ServiceID + ", Location: " + eventLocation + ", Data: " + eventData);

						var httpClient = new HttpClient(new NativeMessageHandler());
						httpClient.DefaultRequestHeaders.Add("Accept", "application/xml");
						httpClient.Timeout = TimeSpan.FromSeconds(20);
						// ID and Who both carry the service ID. Each value is URL-encoded, and
						// When is the current UTC time in the device culture's default format.
						await httpClient.GetAsync(_Endpoint + "?Action=Event&ID=" + WebUtility.UrlEncode(ServiceID) + "&Who=" + WebUtility.UrlEncode(ServiceID) + "&Where=" + WebUtility.UrlEncode(eventLocation) + "&What=" + WebUtility.UrlEncode(eventData) + "&When=" + WebUtility.UrlEncode(DateTime.Now.ToUniversalTime().ToString()));
					}
					catch (OperationCanceledException)
					{
						App.Log(">>>>> Xamarin.ServiceManager.SendData(ServiceID: " + ServiceID + ") -> Operation Cancelled");
					}
					catch (Exception ex)
					{
						App.Log(">>>>> Xamarin.ServiceManager.SendData(ServiceID: " + ServiceID + ") Failed -> " + ex.Message);
						// Track Event - ServiceManager SendData Call Error
						Analytics.TrackException("Service", "Service Manager", "Send Data Failure", ex);
						// swallow any exception
					}
					return; // don't care - swallow exceptions silently
				});
			}
			catch (OperationCanceledException)
			{
				App.Log(">>>>> Xamarin.ServiceManager.SendData(ServiceID: " + ServiceID + ") -> Operation Cancelled");
			}
			catch (Exception ex)
			{
				App.Log(">>>>> Xamarin.ServiceManager.SendData(ServiceID: " + ServiceID + ") Failed -> " + ex.Message);
				// Track Event - ServiceManager SendData Call Error
				Analytics.TrackException("Service", "Service Manager", "Send Data Failure", ex);
			}
		}

		/// <summary>
		/// Run by the map page for the stored service action; unknown commands are ignored without error.
		/// </summary>
		public static void RunCommand(String command)
		{
			// A null or unknown command matches no case and does nothing; the two known commands
			// change the persisted MapEnabled flag.
			switch (command)
			{
				case ("EnableMap"):
					MapEnabled = true;
					break;
				case ("DisableMap"):
					MapEnabled = false;
					break;
				default:
					return; // no op
			}
		}

		private static string _GenerateServiceID()
		{
			// Keeps a GUID's 32 hex digits, upper-cased and without hyphens:
			// 0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9 becomes 0A1B2C3D4E5F60718293A4B5C6D7E8F9.
			string newServiceID = Guid.NewGuid().ToString().Replace("-", "").Replace("|", "").ToUpper();
			Application.Current.Properties["ServiceID"] = newServiceID;
			return newServiceID;
		}

		private static string _GenerateDeviceProperties()
		{
			// Fields are joined with "|" in this order: the upper-cased first letter of the OS
			// name (or the full name plus "Emulator"), idiom, SDK version on Android only, OS
			// release, density, resolution as Item1xItem2, manufacturer and model.
			string newDeviceProperties =
				(App.Device.IsEmulator ? App.Device.OperatingSystem + "Emulator" : App.Device.OperatingSystem[0].ToString().ToUpper()) + "|" + Device.Idiom.ToString() + "|" +
				(Device.RuntimePlatform == "Android" ? App.Device.SDKVersionNumber + "|" : "") + App.Device.OSVersionRelease + "|" + App.Device.Density.ToString() + "|" +
				App.Device.Resolution.Item1.ToString() + "x" + App.Device.Resolution.Item2.ToString() + "|" + App.Device.Manufacturer + "|" + App.Device.Model;
			Application.Current.Properties["DeviceProperties"] = newDeviceProperties;
			return newDeviceProperties;
		}

		/// <summary>
		/// Matches on the local name only, so an attribute in a namespace with the same local name
		/// also counts; it returns at the first match.
		/// </summary>
		private static bool _XElementHasAttribute(XElement element, string attribute)
		{
			List<XAttribute> elementAttributes = new List<XAttribute>(element.Attributes());
			for (int attributeIndex = 0; attributeIndex < elementAttributes.Count; attributeIndex++)
			{
				if (elementAttributes[attributeIndex].Name.LocalName == attribute)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}

	#region Service Types
	public struct ServiceAlert
	{
		public string Title;
		public string Text;
		public string Page;
		public bool IsOverride;
		/// <summary>
		/// Normalizes the input. A null or empty title becomes "Service Alert", a null or empty
		/// page becomes the home page title, and a null override becomes false. Literal backslash-n
		/// pairs in text become line breaks, so "A\\nB" shows as two lines. Text must not be null,
		/// since Replace is called on it.
		/// </summary>
		public ServiceAlert(string text, string title, string targetPage, bool? isOverride)
		{
			Title = (title == null || title.Length == 0) ? "Service Alert" : title;
			Text = text.Replace("\\n", "\n");
			Page = (targetPage == null || targetPage.Length == 0) ? Strings.HomePageTitle : targetPage;
			IsOverride = (isOverride.HasValue && isOverride.Value);
		}
	}

	public struct ServiceAction
	{
		public string Command;
		public ServiceAlert? ServiceAlert;
		/// <summary>
		/// The alert defaults to null, which gives the command-only action built for a
		/// ServiceAction element without a nested alert.
		/// </summary>
		public ServiceAction(string command, ServiceAlert? serviceAlert = null)
		{
			Command = command;
			this.ServiceAlert = serviceAlert;
		}
	}
	#endregion
}
