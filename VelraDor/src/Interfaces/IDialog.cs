using System.Threading.Tasks;

namespace VelraDor.Interfaces
{
	public interface IDialog
	{
		/// <summary>
		/// Returns the text of the button pressed.
		/// </summary>
		Task<string> Show(string title, string body, string positiveButtonText, string negativeButtonText, string neutralButtonText);
	}
}

namespace VelraDor
{
	using VelraDor.Interfaces;

	/// <summary>
	/// The shorter forms: one "Ok" button, or a positive and a negative button.
	/// </summary>
	public static class DialogExtensions
	{
		public static Task<string> Show(this IDialog dialog, string title, string body)
		{
			return dialog.Show(title, body, null, null, "Ok");
		}

		public static Task<string> Show(this IDialog dialog, string title, string body, string positiveButtonText, string negativeButtonText)
		{
			return dialog.Show(title, body, positiveButtonText, negativeButtonText, null);
		}
	}
}
