/*
 * A Grid subclass with an empty constructor and no members of its own.
 */
using Xamarin.Forms;

namespace VelraDor.Controls
{
	public class GridKeyboardView : Grid
	{
		public GridKeyboardView()
		{
		}
	}
}
