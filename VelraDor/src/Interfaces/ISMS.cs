/*
 * Declares read-only flags for sharing text, sending attachments and sending subjects.
 */
namespace VelraDor.Interfaces
{
	public interface ISMS
	{
		bool CanShareText { get; }

		bool CanSendAttachments { get; }

		bool CanSendSubject { get; }

	}
}
