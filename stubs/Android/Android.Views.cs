// Stand-in for the Android.Views, Android.Views.InputMethods, Android.Widget, Android.Graphics and
// Android.Graphics.Drawables members that the app's Android head calls. Views keep what is set on
// them; a text is measured from its size (Lato's line is 1.2 em high, its letters about 0.55 em wide).
// Nothing is drawn, and the members that only the renderers use just compile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags { CenterHorizontal = 1, CenterVertical = 0x10, Center = 0x11, Top = 0x30, Bottom = 0x50, Start = 0x800003 }
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum TextAlignment { Gravity = 1, Center = 4 }
	public enum Keycode { Enter = 66 }
	public enum KeyEventActions { Down = 0, Up = 1 }
	public enum MotionEventActions { Down = 0, Up = 1 }

	public interface IMenuItem { int ItemId { get; } }
	public interface IViewParent { }
	public class KeyEvent : Java.Lang.Object { public Keycode KeyCode { get; set; } public KeyEventActions Action { get; set; } }
	/// <summary>
	/// GetX always gives 0 in this stub, whereas Android gives the touch's x position.
	/// </summary>
	public class MotionEvent : Java.Lang.Object { public MotionEventActions Action { get; set; } public float GetX() => 0; }
	public class WindowManagerLayoutParams : ViewGroup.LayoutParams { public WindowManagerLayoutParams() : base(-1, -1) { } }
	public class Window : Java.Lang.Object { public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams(); }

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-2, -2);
		public IViewParent Parent { get; internal set; }
		public TextAlignment TextAlignment { get; set; }
		/// <summary>
		/// Never set, so always null in this stub. On Android, a view attached to a window has a
		/// window token.
		/// </summary>
		public Java.Lang.Object WindowToken { get; }
		public int Width { get; protected set; }
		public int MeasuredWidth { get; protected set; }
		public int MeasuredHeight { get; protected set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public float X { get; private set; }

		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetPadding(int left, int top, int right, int bottom) => (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);
		public void SetX(float x) => X = x;
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
		/// <summary>
		/// The base View measures nothing in this stub, so MeasuredWidth and MeasuredHeight stay 0.
		/// Android's default sets them from the measure specs.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		public T FindViewById<T>(int id) where T : View => Find(id) as T;
		internal virtual View Find(int id) => Id == id ? this : null;

		public class TouchEventArgs : EventArgs { public bool Handled { get; set; } public MotionEvent Event { get; set; } }
		public class FocusChangeEventArgs : EventArgs { public bool HasFocus { get; set; } }
	}

	public class ViewGroup : View, IViewParent
	{
		readonly List<View> _Children = new List<View>();
		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => _Children.Count;
		public View GetChildAt(int index) => _Children[index];
		public void AddView(View child) { _Children.Add(child); child.Parent = this; }
		internal override View Find(int id) => base.Find(id) ?? _Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

	// The soft keyboard: the stand-in's is the launcher's command line, always at hand.
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, int flags) => true;
		public bool ShowSoftInput(Views.View view, int flags) => true;
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		Drawable[] _Drawables = new Drawable[4];

		public TextView(Context context) : base(context) { TextSize = 14 * Resources.DisplayMetrics.Density; }

		public string Text { get; set; }
		public GravityFlags Gravity { get; set; }
		public Typeface Typeface { get; set; }
		public float TextSize { get; private set; }
		public bool AllCaps { get; private set; }
		public ImeAction ImeOptions { get; set; }
		public global::Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
		public int TotalPaddingLeft => PaddingLeft;
		public int TotalPaddingRight => PaddingRight;
		// The text as the screen shows it.
		internal string Shown => AllCaps ? Text?.ToUpperInvariant() : Text;

		public event EventHandler<EditorActionEventArgs> EditorAction;
		public event EventHandler<global::Android.Text.TextChangedEventArgs> TextChanged;

		public void SetWidth(int pixels) => Width = pixels;
		public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = typeface;
		/// <summary>
		/// Every unit except Px is scaled by both density and font scale here, so Dip sizes also
		/// follow the font scale. Android applies the font scale only to Sp.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.Density * Resources.Configuration.FontScale;
		public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
		public void SetSelectAllOnFocus(bool selectAllOnFocus) { }
		public void SetImeActionLabel(string label, ImeAction actionId) { }
		public Drawable[] GetCompoundDrawables() => _Drawables;
		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => _Drawables = new[] { left, top, right, bottom };

		/// <summary>
		/// The measure specs are ignored here, so text never wraps or is cut to fit a given width,
		/// as it would on Android.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasuredWidth = (int)Math.Ceiling((Shown?.Length ?? 0) * TextSize * 0.55) + PaddingLeft + PaddingRight;
			MeasuredHeight = (int)Math.Ceiling(TextSize * 1.2) + PaddingTop + PaddingBottom;
		}

		public class EditorActionEventArgs : EventArgs { public ImeAction ActionId { get; set; } public KeyEvent Event { get; set; } }
	}

	public class EditText : TextView { public EditText(Context context) : base(context) { } }
	public class Button : TextView { public Button(Context context) : base(context) { } }
	public class ImageButton : View { public ImageButton(Context context) : base(context) { } }

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public float WeightSum { get; set; }
		public GravityFlags Gravity { get; private set; }
		public void SetGravity(GravityFlags gravity) => Gravity = gravity;

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public float Weight { get; set; }
		}
	}
}

namespace Android.Graphics
{
	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public struct Color
	{
		public byte A, R, G, B;
		public static Color Argb(int alpha, int red, int green, int blue) => new Color { A = (byte)alpha, R = (byte)red, G = (byte)green, B = (byte)blue };
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public int Width() => Right - Left;
	}

	public class Paint : Java.Lang.Object
	{
		public float TextSize { get; set; }
		public void GetTextBounds(string text, int start, int end, Rect bounds) =>
			(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom) = (0, -(int)Math.Ceiling(TextSize), (int)Math.Ceiling((end - start) * TextSize * 0.55), 0);
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string path) { Path = path; }
		internal string Path { get; }

		// Reads the font from the app's Assets/; a missing or non-TrueType/OpenType file fails as on Android.
		public static Typeface CreateFromAsset(AssetManager assets, string path)
		{
			string file = assets.PathOf(path);
			var head = new byte[4];
			try { using (var stream = File.OpenRead(file)) stream.ReadExactly(head); } catch (IOException) { }
			if (BitConverter.ToUInt32(head) != 0x100 && System.Text.Encoding.ASCII.GetString(head) != "OTTO")
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			return new Typeface(file);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public int IntrinsicWidth { get; set; }
		public int IntrinsicHeight { get; set; }
		/// <summary>
		/// The bounds are dropped in this stub, whereas Android keeps them on the drawable.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom) { }
	}
}
