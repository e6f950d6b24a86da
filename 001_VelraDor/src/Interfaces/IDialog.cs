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
