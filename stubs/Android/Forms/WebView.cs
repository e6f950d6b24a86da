// Stand-in for the Forms Android WebViewRenderer: it takes the address or HTML it is given, keeps
// the history for back/forward, and reports each navigation done; nothing is fetched or drawn.
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace StandIn
{
	public static partial class Forms
	{
		static void Web(WebView web)
		{
			var history = new List<WebViewSource>();
			int at = -1;
			IWebViewController controller = web;
			void Go(WebNavigationEvent kind, WebViewSource source, int to)
			{
				var navigating = new WebNavigatingEventArgs(kind, source, Address(source));
				controller.SendNavigating(navigating);
				if (navigating.Cancel) return;
				if (kind == WebNavigationEvent.NewPage) { history.RemoveRange(at + 1, history.Count - at - 1); history.Add(source); to = history.Count - 1; }
				at = to;
				controller.CanGoBack = at > 0;
				controller.CanGoForward = at < history.Count - 1;
				controller.SendNavigated(new WebNavigatedEventArgs(kind, source, Address(source), WebNavigationResult.Success));
			}
			void Load() { if (web.Source != null) Go(WebNavigationEvent.NewPage, web.Source, 0); }
			web.PropertyChanged += (s, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) MainThread.Post(Load); };
			controller.GoBackRequested += (s, e) => { if (at > 0) Go(WebNavigationEvent.Back, history[at - 1], at - 1); };
			controller.GoForwardRequested += (s, e) => { if (at < history.Count - 1) Go(WebNavigationEvent.Forward, history[at + 1], at + 1); };
			controller.ReloadRequested += (s, e) => { if (at >= 0) Go(WebNavigationEvent.Refresh, history[at], at); };
			MainThread.Post(Load);
		}

		// An HTML source is loaded at Android's asset base address, as the renderer does.
		static string Address(WebViewSource source) => source is UrlWebViewSource url ? url.Url : (source as HtmlWebViewSource)?.BaseUrl ?? "file:///android_asset/";

		static string Page(WebViewSource source)
		{
			if (!(source is HtmlWebViewSource html)) return Address(source);
			var text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html.Html ?? "", @"<(style|script|head)\b.*?</\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), @"\s+", " ")).Trim();
			return "html \"" + (text.Length > 100 ? text.Substring(0, 100) + "..." : text) + "\"";
		}
	}
}
