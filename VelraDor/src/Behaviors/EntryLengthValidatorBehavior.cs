using Xamarin.Forms;

namespace VelraDor.Behaviors
{
	public class EntryLengthValidatorBehavior : Behavior<Entry>
	{
		/// <summary>
		/// Text longer than this, 50 by default, is cut back to this many characters.
		/// </summary>
		public int MaxLength { get; set; } = 50;

		protected override void OnAttachedTo(BindableObject bindable)
		{
			((Entry)bindable).TextChanged += OnEntryTextChanged;
			base.OnAttachedTo(bindable);
		}

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			base.OnDetachingFrom(bindable);
			((Entry)bindable).TextChanged -= OnEntryTextChanged;
		}

		void OnEntryTextChanged(object sender, TextChangedEventArgs args)
		{
			// Setting Text here raises TextChanged again, but the shorter text passes the check
			// and ends the loop. A null text has nothing to cut.
			if (args.NewTextValue?.Length > MaxLength)
			{
				((Entry)sender).Text = args.NewTextValue.Substring(0, MaxLength);
			}
		}
	}
}
