/*
 * BoxView with a bindable CornerRadius, default 0.0, whose CLR property reads and writes the
 * bindable store.
 */
using Xamarin.Forms;

namespace AlsaRex.Controls
{
	public class RoundedBox : BoxView
	{
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedBox), 0.0);

		public double CornerRadius
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
	}
}
