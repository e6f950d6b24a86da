/*
 * Declares clearing web cookies and opening a URL in the device browser.
 */
namespace VelraDor.Interfaces
{
	public interface IWebHandler
	{
		void ClearCookies();
		void LaunchUrlInDeviceBrowser(string url);
	}
}
