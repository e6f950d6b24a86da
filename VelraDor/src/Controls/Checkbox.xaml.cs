using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelraDor.Controls
{
	public partial class Checkbox : ContentView
	{
		/// <summary>
		/// Changing the value swaps the image and raises CheckedChanged, whether set by tap, code
		/// or binding.
		/// </summary>
		public static readonly BindableProperty IsCheckedProperty =
						BindableProperty.Create("IsChecked", typeof(bool), typeof(Checkbox), false, propertyChanged: (bindable, oldValue, newValue) =>
		{
			var boxImage = (bindable as Checkbox).boxImage;
			boxImage.Source = (bool)newValue ? "IconBlackCheckboxChecked" : "IconBlackCheckbox";
			(bindable as Checkbox).CheckedChanged?.Invoke(bindable, (bool)newValue);
		}, defaultBindingMode: BindingMode.OneWay);

		public event EventHandler<bool> CheckedChanged;

		public Checkbox()
		{
			InitializeComponent();

			boxImage.HeightRequest = 25;
			boxImage.WidthRequest = 25;
			// The property callback does not run for the default value, so the initial image is
			// set here.
			boxImage.Source = IsChecked ? "IconBlackCheckboxChecked" : "IconBlackCheckbox";
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:VelraDor.Controls.Checkbox"/> is checked.
		/// </summary>
		/// <value><c>true</c> if is checked; otherwise, <c>false</c>.</value>
		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		/// <summary>
		/// Called when the check box is tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		public void OnCheckBoxTapped(object sender, EventArgs args)
		{
			// Tapping toggles and so raises CheckedChanged through the property callback.
			IsChecked = !IsChecked;
		}
	}
}
