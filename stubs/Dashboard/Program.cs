// Stands in for the dashboard server (Config.Domain), which cannot be had here: a small working
// replacement on 127.0.0.1 that answers every URL that Config builds from a data file
// (dashboard.json), with part 1's own models. The installer download (Config.Blob) is not served.
// Usage: Dashboard.exe <port> [data file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using MT4ExpertAdvisor.Code.Model;
using MT5ExpertAdvisor.Code.Model;
using Newtonsoft.Json;

namespace Dashboard
{
	public static class Program
	{
		private static Data _data;
		private static readonly List<string> SavedSymbols = new List<string>();

		public static void Main(string[] args)
		{
			_data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dashboard.json")));
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
			listener.Start();
			Console.WriteLine($"Dashboard on http://127.0.0.1:{args[0]}");
			while (true)
			{
				var context = listener.GetContext();
				try
				{
					Answer(context.Request, context.Response);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			var apiKey = request.QueryString["apikey"] ?? request.QueryString["apiKey"];
			Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {body}");
			switch (request.Url.AbsolutePath.ToLowerInvariant())
			{
				case "/permission/checkmt4brokerwidgetsaccess":
					var form = HttpUtility.ParseQueryString(body);
					Write(response, "application/json", JsonConvert.SerializeObject(CheckAccess(apiKey, form["servername"], form["accountId"])));
					break;
				case "/metatrader/getsynonymsandsignalcentersymbols":
					Write(response, "application/json", JsonConvert.SerializeObject(new SymbolsSynonymsModel { Synonyms = _data.Synonyms, SignalCentreSymbols = _data.SignalCentreSymbols }));
					break;
				case "/metatrader/saveusersymbols":
					SavedSymbols.Add(body);
					Write(response, "text/plain", SavedSymbols.Count.ToString());
					break;
				case "/metatrader/getmt4appversion":
					Write(response, "text/plain", _data.AppVersion);
					break;
				case "/assetiqfailure":
					Write(response, "text/plain", "");
					break;
				case "/widgets/widget":
					Write(response, "text/html", Page(request.QueryString["widgetname"], request.QueryString));
					break;
				default:
					if (request.Url.AbsolutePath.StartsWith("/widget/", StringComparison.OrdinalIgnoreCase))
						Write(response, "text/html", Page(request.Url.AbsolutePath.Substring("/widget/".Length), request.QueryString));
					else
						response.StatusCode = 404;
					break;
			}
		}

		/// <summary>
		/// An unknown key is wrong; a key with no widgets, or used on a server or account that its
		/// entry does not list, has no access.
		/// </summary>
		private static MetatraderAccessModel CheckAccess(string apiKey, string server, string accountId)
		{
			if (apiKey == null || !_data.Keys.TryGetValue(apiKey, out var access))
				return new MetatraderAccessModel { Status = MetatraderAccessStatus.WrongKey };
			if (access.Widgets == null || access.Widgets.Length == 0)
				return new MetatraderAccessModel { Status = MetatraderAccessStatus.NoAccess };
			if (access.Servers != null && !access.Servers.Contains(server))
				return new MetatraderAccessModel { Status = MetatraderAccessStatus.NoServerAccess };
			if (access.Accounts != null && !access.Accounts.Contains(accountId))
				return new MetatraderAccessModel { Status = MetatraderAccessStatus.NoAccountAccess };
			return new MetatraderAccessModel { Status = MetatraderAccessStatus.Success, Widgets = access.Widgets, NameMap = access.NameMap };
		}

		/// <summary>
		/// A plain widget page: which widget and parameters it was asked for, what the program has
		/// given it so far, and a message it can post to its host.
		/// </summary>
		private static string Page(string widget, System.Collections.Specialized.NameValueCollection parameters)
		{
			var rows = string.Concat(parameters.AllKeys.Select(k => $"<tr><td>{HttpUtility.HtmlEncode(k)}</td><td>{HttpUtility.HtmlEncode(parameters[k])}</td></tr>"));
			return $@"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>{HttpUtility.HtmlEncode(widget)}</title></head>
<body>
<h1>{HttpUtility.HtmlEncode(widget)}</h1>
<table>{rows}</table>
<p><input id=""message"" size=""60"" value='{{""Action"":""Buy"",""Symbol"":""EURUSD"",""Volume"":0.01}}'> <button onclick=""post()"">Post to the host</button></p>
<pre id=""state""></pre>
<script>
function post() {{
  if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(JSON.parse(document.getElementById('message').value));
}}
setInterval(function () {{
  document.getElementById('state').textContent = JSON.stringify({{ userData: window.userData, allSymbols: window.allSymbols, candlesData: window.candlesData, trackedSymbols: window.trackedSymbols, orderResult: window.orderResult }}, null, 1);
}}, 1000);
</script>
</body></html>";
		}

		private static void Write(HttpListenerResponse response, string contentType, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			response.ContentType = contentType + "; charset=utf-8";
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		private class Data
		{
			public string AppVersion { get; set; }
			public Dictionary<string, Access> Keys { get; set; }
			public Dictionary<string, string[]> Synonyms { get; set; }
			public string[] SignalCentreSymbols { get; set; }
		}

		/// <summary>
		/// What an API key may use. Servers and Accounts, when given, are the only ones allowed.
		/// </summary>
		private class Access
		{
			public string[] Servers { get; set; }
			public string[] Accounts { get; set; }
			public PermissionName[] Widgets { get; set; }
			public Dictionary<string, string> NameMap { get; set; }
		}
	}
}
