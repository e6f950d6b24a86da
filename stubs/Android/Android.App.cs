// Stand-in for the Android.App members that the app's Android head calls: the [Activity] attribute
// (read by the stand-in device as Android's build reads it into the manifest), Activity with its
// lifecycle driven by the device (StandIn.Device), Application.Context, and AlertDialog, which the
// device shows over the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label, Icon, Theme;
		public bool MainLauncher, NoHistory;
		public ConfigChanges ConfigurationChanges;
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public class Activity : Context
	{
		View _Content;
		internal bool Resumed, Stopped;

		public Intent Intent { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		// The configuration the activity hands on here is the one its resources keep (text sizes follow its font scale).
		public virtual void OnConfigurationChanged(Configuration newConfig) => Resources.Configuration.FontScale = newConfig.FontScale;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnBackPressed() => Finish();

		public void Finish() => StandIn.Device.Finish(this);
		public void StartActivityForResult(Intent intent, int requestCode) => StandIn.Device.StartActivity(this, intent, requestCode);
		public bool ShouldShowRequestPermissionRationale(string permission) => StandIn.Device.ShouldShowRationale(permission);
		public T FindViewById<T>(int id) where T : View => _Content?.FindViewById<T>(id);

		// Inflates Resources/layout/<name>.xml: toolbars, groups and plain views, with their ids.
		public void SetContentView(int layoutResID) =>
			_Content = Inflate(XElement.Load(Path.Combine(StandIn.DeviceSettings.AppDir, "Resources", "layout", Resources.NameOf("Layout", layoutResID) + ".xml")));

		View Inflate(XElement element)
		{
			// Only toolbars, groups and plain Views are built here. An element such as TextView
			// becomes a plain View, or a ViewGroup if it has children, so FindViewById<TextView>
			// on it gives null. Android instead inflates the named class. No attribute but the id
			// is read.
			View view = element.Name.LocalName.EndsWith("Toolbar") ? new AndroidX.AppCompat.Widget.Toolbar(this) : element.HasElements ? new ViewGroup(this) : new View(this);
			string id = PackageManager.Attr(element, "id");
			if (id != null) view.Id = Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
			foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Inflate(child));
			return view;
		}

		// The device's calls into the lifecycle.
		internal void Create() { OnCreate(null); OnStart(); OnPostCreate(null); Show(); }
		internal void Show() { if (Stopped) { Stopped = false; OnStart(); } if (!Resumed) { Resumed = true; OnResume(); } }
		internal void Pause() { if (Resumed) { Resumed = false; OnPause(); } }
		internal void Stop() { Pause(); if (!Stopped) { Stopped = true; OnStop(); } }
		internal void Destroy() { Stop(); OnDestroy(); }
		internal void Deliver(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public class AlertDialog : Java.Lang.Object, IDialogInterface
	{
		readonly Builder _Builder;
		readonly Dictionary<int, Button> _Buttons = new Dictionary<int, Button>();
		IDialogInterfaceOnShowListener _OnShow;
		IDialogInterfaceOnCancelListener _OnCancel;
		readonly StandIn.Device.Overlay _Overlay;

		AlertDialog(Builder builder)
		{
			_Builder = builder;
			// The button panel as AlertDialog lays it out: neutral, a spacer, negative, positive.
			var panel = new LinearLayout(builder.Context);
			foreach (int which in new[] { -3, 0, -2, -1 })
			{
				if (which == 0) { panel.AddView(new AndroidX.Legacy.Widget.Space(builder.Context)); continue; }
				builder.Buttons.TryGetValue(which, out var button);
				panel.AddView(_Buttons[which] = new AndroidX.AppCompat.Widget.AppCompatButton(builder.Context)
				{
					Text = button.Text, Visibility = button.Text == null ? ViewStates.Gone : ViewStates.Visible, LayoutParameters = new LinearLayout.LayoutParams(-2, -2)
				});
			}
			_Overlay = new StandIn.Device.Overlay
			{
				Text = () => "[dialog] " + ((_Builder.Title as TextView)?.Text ?? "") + "\n  " + ((_Builder.View as TextView)?.Text ?? "").Replace("\n", "\n  "),
				Buttons = () => _Buttons.Values.Where(b => b.Visibility == ViewStates.Visible).Select(b => b.Shown),
				Press = Click,
				Back = () => { if (_Builder.Cancelable) Cancel(); }
			};
		}

		public Window Window { get; } = new Window();
		public bool IsShowing { get; private set; }

		/// <summary>
		/// The buttons exist from Create on in this stub. Android's AlertDialog builds them only
		/// when the dialog is first shown and gives null before that.
		/// </summary>
		public Button GetButton(int whichButton) => _Buttons.TryGetValue(whichButton, out var button) ? button : null;
		public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => _OnShow = listener;
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _OnCancel = listener;

		public void Show()
		{
			if (IsShowing) return;
			IsShowing = true;
			StandIn.Device.Push(_Overlay);
			_OnShow?.OnShow(this);
		}

		public void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			StandIn.Device.Remove(_Overlay);
		}

		public void Cancel()
		{
			if (!IsShowing) return;
			_OnCancel?.OnCancel(this);
			Dismiss();
		}

		// A button press runs its listener, then the dialog closes.
		void Click(string text)
		{
			int which = _Buttons.First(b => b.Value.Shown == text).Key;
			_Builder.Buttons[which].Handler?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			internal readonly Context Context;
			internal readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
			internal View Title, View;
			internal bool Cancelable = true;

			public Builder(Context context) { Context = context; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons[-1] = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons[-2] = (text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { Buttons[-3] = (text, handler); return this; }
			public Builder SetCustomTitle(View view) { Title = view; return this; }
			public Builder SetView(View view) { View = view; return this; }
			public Builder SetCancelable(bool cancelable) { Cancelable = cancelable; return this; }
			public AlertDialog Create() => new AlertDialog(this);
		}
	}
}
