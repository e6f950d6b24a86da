#pragma warning disable 1591

namespace VelraDor.Droid
{
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			public const int x_clear = 2131230720;
		}

		public partial class Id
		{
			public const int action_bar = 2131361792;
			public const int toolbar = 2131361793;
		}

		public partial class Layout
		{
			public const int Tabbar = 2131558400;
			public const int Toolbar = 2131558401;
		}
	}
}
#pragma warning restore 1591
