// Stand-in for the Xamarin.Forms Android platform as the app's Android head calls it:
// FormsAppCompatActivity (hands the app, back, sleep and resume to the headless Forms platform in
// StandIn.Forms), Forms.Init, ExportRenderer, FormsMaps.Init, Xamarin.Essentials' Android Platform
// members, and the renderer base classes, which only compile: the stand-in creates no native views.
using System;
using Android.OS;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(AContext activity, Bundle bundle)
		{
			var metrics = activity.Resources.DisplayMetrics;
			StandIn.Forms.Density = metrics.Density;
			StandIn.Forms.Init(StandIn.DeviceSettings.DataDir);
			StandIn.Forms.SetScreenSize((double)metrics.WidthPixels / metrics.Density, (double)metrics.HeightPixels / metrics.Density);
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}
}

namespace Xamarin
{
	// The Maps stand-in draws nothing, so it needs no platform set-up.
	public static class FormsMaps { public static void Init(Android.App.Activity activity, Bundle bundle) { } }
}

namespace Xamarin.Essentials
{
	// The Essentials stand-in asks no permissions of its own, so none are pending.
	public static class Platform
	{
		public static void Init(Android.App.Activity activity, Bundle bundle) { }
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		bool _Loaded, _Asleep;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }
		AndroidX.AppCompat.Widget.Toolbar _ActionBar;

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => _ActionBar = toolbar;

		// The page renderer of a NavigationPage (TabbedPage) brings the toolbar (tab bar) layout.
		protected void LoadApplication(Application application)
		{
			StandIn.Forms.Load(application);
			_Loaded = true;
			int layout = application.MainPage is TabbedPage ? TabLayoutResource : application.MainPage is NavigationPage ? ToolbarResource : 0;
			if (layout != 0) SetContentView(layout);
		}

		// Back goes to the Forms app first (modal, page, the page's own handler); unhandled, the activity finishes.
		public override void OnBackPressed()
		{
			if (!_Loaded || !StandIn.Forms.Back()) base.OnBackPressed();
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (_Loaded) { _Asleep = true; StandIn.Forms.Sleep(); }
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (_Asleep) { _Asleep = false; StandIn.Forms.Resume(); }
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public TElement OldElement { get; set; }
		public TElement NewElement { get; set; }
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
	{
		protected VisualElementRenderer(AContext context) : base(context) { }
		public TElement Element { get; protected set; }
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(AContext context) : base(context) { }
		public TNativeView Control { get; protected set; }
		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
	}

	public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText> { public EntryRenderer(AContext context) : base(context) { } }
	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView> { public LabelRenderer(AContext context) : base(context) { } }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public class NavigationPageRenderer : VisualElementRenderer<NavigationPage> { public NavigationPageRenderer(AContext context) : base(context) { } }
}
