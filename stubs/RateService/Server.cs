// A replacement for the rate lookup service and the status service the app calls, for running and testing here.
// HTTP/1.1 on 127.0.0.1, matched by the path's last segment: AddressRates.aspx and LatLongRates.aspx look up
// places.xml and answer the XML that GISData.ParseResponseXML reads; Status.aspx answers Action=Startup with the
// status file (the <message><status> shape ServiceManager.Startup reads) and records Action=Event calls.
// Delay and Failure make the rate lookups slow or failing (--delay ms, --fail status).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace RateService;

public class Server : IDisposable
{
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	static readonly Dictionary<string, string> Abbrev = new()
	{
		["STREET"] = "ST", ["AVENUE"] = "AVE", ["AV"] = "AVE", ["ROAD"] = "RD", ["DRIVE"] = "DR", ["BOULEVARD"] = "BLVD",
		["LANE"] = "LN", ["PLACE"] = "PL", ["COURT"] = "CT", ["HIGHWAY"] = "HWY", ["NORTH"] = "N", ["SOUTH"] = "S",
		["EAST"] = "E", ["WEST"] = "W", ["NORTHEAST"] = "NE", ["NORTHWEST"] = "NW", ["SOUTHEAST"] = "SE", ["SOUTHWEST"] = "SW",
		["FIRST"] = "1ST", ["SECOND"] = "2ND", ["THIRD"] = "3RD", ["FOURTH"] = "4TH"
	};
	readonly TcpListener _listener;
	readonly XElement[] _places;
	readonly List<string> _events = new(), _requests = new();

	/// <summary>Status file served for Action=Startup; null answers an empty status.</summary>
	public string StatusFile { get; set; }
	/// <summary>Milliseconds a rate lookup waits before answering; Failure, when not 0, is the HTTP status it answers instead.</summary>
	public int Delay { get; set; }
	public int Failure { get; set; }
	/// <summary>The bound port (useful with port 0), once started.</summary>
	public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
	/// <summary>Raw query strings of the Action=Event calls received, oldest first.</summary>
	public string[] Events { get { lock (_events) return _events.ToArray(); } }
	/// <summary>Every request target (path and query) received, oldest first.</summary>
	public string[] Requests { get { lock (_requests) return _requests.ToArray(); } }

	public Server(int port, string statusFile = null, string placesFile = null)
	{
		_listener = new TcpListener(IPAddress.Loopback, port);
		StatusFile = statusFile;
		_places = XDocument.Load(placesFile ?? Path.Combine(AppContext.BaseDirectory, "places.xml")).Root.Elements("place").ToArray();
	}

	public void Start() { _listener.Start(); _ = _AcceptAsync(); }
	public void Stop() => _listener.Stop();
	public void Dispose() => Stop();

	async Task _AcceptAsync()
	{
		while (true)
		{
			TcpClient client;
			try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
			_ = Task.Run(() => _Serve(client));
		}
	}

	void _Serve(TcpClient client)
	{
		using (client)
		{
			var stream = client.GetStream();
			var reader = new StreamReader(stream, Encoding.ASCII);
			string[] line = (reader.ReadLine() ?? "").Split(' ');
			while (!string.IsNullOrEmpty(reader.ReadLine())) { }
			(int code, string body) = (400, "");
			if (line.Length > 1)
				try { (code, body) = Answer(line[1]); } catch (Exception ex) { (code, body) = (500, ex.Message); }
			byte[] data = Encoding.UTF8.GetBytes(body);
			byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {code} {(code == 200 ? "OK" : "Error")}\r\nContent-Type: application/xml; charset=utf-8\r\nContent-Length: {data.Length}\r\nConnection: close\r\n\r\n");
			stream.Write(head); stream.Write(data);
		}
	}

	/// <summary>Answers one request target ("/any/prefix/Name.aspx?query") with an HTTP status and body.</summary>
	public (int Status, string Body) Answer(string target)
	{
		lock (_requests) _requests.Add(target);
		int qi = target.IndexOf('?');
		string path = qi < 0 ? target : target[..qi], query = qi < 0 ? "" : target[(qi + 1)..];
		var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (string part in query.Split('&'))
		{
			int e = part.IndexOf('=');
			if (e > 0) q[WebUtility.UrlDecode(part[..e])] = WebUtility.UrlDecode(part[(e + 1)..]);
		}
		string Get(string key) => q.TryGetValue(key, out string v) ? v : "";
		string name = path[(path.LastIndexOf('/') + 1)..].ToLowerInvariant();
		if (name.EndsWith("rates.aspx")) { Thread.Sleep(Delay); if (Failure != 0) return (Failure, ""); }
		switch (name)
		{
			case "addressrates.aspx": return (200, _Address(Get("addr"), Get("city"), Get("zip")).ToString());
			case "latlongrates.aspx": return (200, _Position(Get("latitude"), Get("longitude")).ToString());
			case "status.aspx" when Get("Action") == "Startup":
				return (200, StatusFile == null ? "<message><status /></message>" : File.ReadAllText(StatusFile));
			case "status.aspx" when Get("Action") == "Event":
				lock (_events) _events.Add(query);
				Console.WriteLine("Event " + query);
				return (200, "");
		}
		return (404, "");
	}

	XElement _Address(string addr, string city, string zip)
	{
		var inZip = _places.Where(p => (string)p.Attribute("zip") == zip.Trim()).ToArray();
		if (inZip.Length == 0) return _Reply(6, null, "no match");
		string[] words = _Norm(addr).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length > 1 && int.TryParse(words[0], out int number))
		{
			string name = string.Join(" ", words.Skip(1));
			foreach (var place in inZip.Where(p => city.Trim() == "" || _Squash(city) == _Squash((string)p.Attribute("city"))))
				foreach (var st in place.Elements("street"))
					if (_Norm((string)st.Attribute("name")) == name && number >= (int)st.Attribute("from") && number <= (int)st.Attribute("to"))
					{
						string[] at = ((string)st.Attribute("at")).Split(' ');
						return _Reply(0, place, "exact", number + " " + (string)st.Attribute("name"), (string)st.Attribute("plus4"), at[0], at[1]);
					}
		}
		double[] a = _Area(inZip[0]);
		return _Reply(5, inZip[0], "zip only", "", "", Math.Round((a[0] + a[2]) / 2, 6).ToString(Inv), Math.Round((a[1] + a[3]) / 2, 6).ToString(Inv));
	}

	XElement _Position(string latitude, string longitude)
	{
		if (!double.TryParse(latitude, NumberStyles.Float, Inv, out double lat) || !double.TryParse(longitude, NumberStyles.Float, Inv, out double lon)
			|| !(Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180))
			return _Reply(7, null, "invalid position");
		if (lat < 45.55 || lat > 49.0 || lon < -124.8 || lon > -116.9) return _Reply(6, null, "outside state");
		foreach (var place in _places)
		{
			double[] a = _Area(place);
			if (lat >= a[0] && lat <= a[2] && lon >= a[1] && lon <= a[3])
				return _Reply(0, place, "position", "", "", lat.ToString(Inv), lon.ToString(Inv));
		}
		return _Reply(6, null, "no match");
	}

	static XElement _Reply(int result, XElement place, string hint, string street = "", string plus4 = "", string lat = "", string lon = "")
	{
		string code = (string)place?.Attribute("loccode") ?? "0";
		var reply = new XElement("response", new XAttribute("result", result), new XAttribute("loccode", code), new XAttribute("conf", _Conf(code)),
			new XAttribute("rate", (string)place?.Attribute("rate") ?? "0"), new XAttribute("debughint", hint));
		if (place != null)
			reply.Add(new XElement("results", new XAttribute("location", street), new XAttribute("city", place.Attribute("city").Value),
					new XAttribute("zip", place.Attribute("zip").Value), new XAttribute("plus4", plus4), new XAttribute("latitude", lat), new XAttribute("longitude", lon)),
				new XElement("rate", new XAttribute("jurisdiction", (string)place.Attribute("jurisdiction") ?? place.Attribute("city").Value),
					new XAttribute("county", place.Attribute("county").Value), new XAttribute("tribe", (string)place.Attribute("tribe") ?? "")));
		return reply;
	}

	// Confirmation code: FNV-1a of the location code and today's UTC date, as 8 hex digits.
	static string _Conf(string code)
	{
		uint h = 2166136261;
		foreach (char c in code + DateTime.UtcNow.ToString("yyyyMMdd", Inv)) h = (h ^ c) * 16777619;
		return h.ToString("X8");
	}

	static double[] _Area(XElement place) => ((string)place.Attribute("area")).Split(' ').Select(s => double.Parse(s, Inv)).ToArray();
	static string _Squash(string s) => new string(s.ToUpperInvariant().Where(char.IsLetter).ToArray());
	static string _Norm(string s) => string.Join(" ", new string(s.ToUpperInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
		.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => Abbrev.TryGetValue(w, out string a) ? a : w));
}

static class Program
{
	static void Main(string[] args)
	{
		int port = 5080, delay = 0, fail = 0; string status = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			else if (args[i] == "--status") status = args[i + 1];
			else if (args[i] == "--delay") delay = int.Parse(args[i + 1]);
			else if (args[i] == "--fail") fail = int.Parse(args[i + 1]);
		var server = new Server(port, status) { Delay = delay, Failure = fail };
		server.Start();
		Console.WriteLine($"RateService on http://127.0.0.1:{server.Port}/ (status file: {status ?? "none"}); Ctrl+C stops");
		Thread.Sleep(Timeout.Infinite);
	}
}
