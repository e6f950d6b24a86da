/*
 * Declares sharing by email or by text, with flags for each capability; email recipients, copies
 * and the attachment are optional.
 */
namespace VelraDor.Interfaces
{
	public interface ISharing
	{
		bool CanShareEmail { get; }
		bool CanShareText { get; }

		void ShareEmail(string subject, string body, bool isHTML, string[] to = null, string[] cc = null, string[] bcc = null, string attachmentText = null, string attachmentFileExtension = null);

		void ShareText(string title, string subject, string text, string uri);
	}
}
