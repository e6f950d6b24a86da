using Android.Content;
using Xamarin.Forms.Platform.Android;



[assembly: Xamarin.Forms.ExportRenderer(typeof(VelraDor.Controls.TitleEntry), typeof(VelraDor.Droid.Renderers.TitleEntryRenderer))]
namespace VelraDor.Droid.Renderers
{
	// Used To Set Up The Custom Font Used In The Application
	//		Setting the Entry field to select all on focus doesn't seem to work from XAML?
	//		It doesn't seem to work from the the base class either? So, they are refactored
	//		into their respective class derivations.
	public class TitleEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        // METHODS
		//  Constructor  //
        public TitleEntryRenderer(Context context) : base(context)
        {
        }


		//  OnLayout  //
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			// Control is used without a null check, unlike OnElementChanged.
			base.OnLayout(changed, left, top, right, bottom);

			// this bit of routine is critical to getting the font to work all. the. time.
			Control.SetTypeface(MainActivity.AppFont, Android.Graphics.TypefaceStyle.Normal);
		}



        // OnElementChanged //
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> args)
		{
			base.OnElementChanged(args);

			if (base.Control != null)
			{
				// Every focus selects the whole entry so typing replaces it.
				Control.SetSelectAllOnFocus(true);
			}
		}
	}
}
