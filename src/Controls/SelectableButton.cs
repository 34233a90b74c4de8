/*
 * ExtendedButton that shows a selected state through colors: selected uses ButtonBack and
 * ButtonText, and unselected uses UnitBack and White.
 */
using Xamarin.Forms;

using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class SelectableButton : ExtendedButton
	{
		bool _isSelected;

		/// <summary>
		/// The base always receives Center; the requested alignment replaces it once the base
		/// constructor has run.
		/// </summary>
		public SelectableButton(bool isSelected, TextAlignment alignment = TextAlignment.Center) : base(TextAlignment.Center)
		{
			_isSelected = isSelected;

			HorizontalTextAlignment = alignment;

			BackgroundColor = _isSelected? Design.ButtonBack : Design.UnitBack;
			TextColor = _isSelected? Design.ButtonText : Design.White;
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// Setting the current value again returns early and leaves the colors alone.
				if(_isSelected == value)
					return;

				_isSelected = value;
				BackgroundColor = _isSelected? Design.ButtonBack : Design.UnitBack;
				TextColor = _isSelected? Design.ButtonText : Design.White;
			}
		}
	}
}
