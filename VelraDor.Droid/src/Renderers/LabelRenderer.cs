/*
 * Applies the app font, MainActivity.AppFont, to every Xamarin.Forms Label on Android, both when
 * the native view is first attached and again after each layout pass.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(VelraDor.Droid.Renderers.LabelRenderer))]
namespace  VelraDor.Droid.Renderers
{
    public class LabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
    {
		//  Constructor  //
		public LabelRenderer(Context context) : base(context)
		{
		}


        // METHODS
        //  OnLayout  //
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
			base.OnLayout(changed, left, top, right, bottom);

			if (base.Control != null)
			{
				// Reapplied after the base layout has run, and only while a native view exists,
				// with the normal style.
				base.Control.SetTypeface(MainActivity.AppFont, Android.Graphics.TypefaceStyle.Normal);
			}
        }


        //  OnElementChanged  //
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);

			// this is the bit that needed to be added for Xamarin Forms v5.0
			if (base.Control != null)
			{
				base.Control.Typeface = MainActivity.AppFont;
			}
		}
	}
}
