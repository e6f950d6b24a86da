// Stand-in for ModernHttpClient's NativeMessageHandler (not served by any registry here):
// it hands every request on to .NET's own HttpClientHandler, counting the calls in flight so the
// stand-in device can tell when the app is waiting on the network.
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
		static int _InFlight;

		public static int InFlight => Volatile.Read(ref _InFlight);

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			Interlocked.Increment(ref _InFlight);
			try
			{
				var response = await base.SendAsync(request, cancellationToken);
				await response.Content.LoadIntoBufferAsync();
				return response;
			}
			finally { Interlocked.Decrement(ref _InFlight); }
		}
	}
}
