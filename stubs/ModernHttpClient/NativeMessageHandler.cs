// Stand-in for ModernHttpClient's NativeMessageHandler (not served by any registry here):
// it hands every request on to .NET's own HttpClientHandler.
using System.Net.Http;

namespace ModernHttpClient
{
	public class NativeMessageHandler : HttpClientHandler
	{
	}
}
