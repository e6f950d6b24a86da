/*
 * Extends Entry with a bindable ReturnType property, defaulting to Done, and its own Completed
 * event, which fires only when InvokeCompleted is called and then passes this control with null
 * event arguments.
 */
using Xamarin.Forms;

namespace VelraDor.Controls
{
	//https://blog.xamarin.com/xamarin-forms-101-customizing-controls/
	public class CustomEntry : Entry
	{
		public event System.EventHandler Completed;

		public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create("ReturnType", typeof(ReturnType), typeof(CustomEntry), ReturnType.Done);


		public ReturnType ReturnType
		{
			get { return (ReturnType)GetValue(ReturnTypeProperty); }
			set { SetValue(ReturnTypeProperty, value); }
		}

		public CustomEntry()
		{
		}

		public void InvokeCompleted()
		{
			if(Completed != null)
			{
				Completed(this, null);
			}
		}
	}
	//https://blog.xamarin.com/xamarin-forms-101-customizing-controls/
	public enum ReturnType
	{
		Go,
		Next,
		Done,
		Send,
		Search
	}
}
