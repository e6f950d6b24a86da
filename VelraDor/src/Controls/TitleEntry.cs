/*
 * An Entry subclass with an empty constructor and no members of its own.
 */
using Xamarin.Forms;

namespace VelraDor.Controls
{
    public class TitleEntry:Entry
    {
        public TitleEntry()
        {
        }
    }
}
