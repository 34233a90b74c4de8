/*
 * Custom-drawn checkbox: a dot over a bordered square, with a text label and an optional
 * underlined link label beside it, all in one centered horizontal row. The checked state lives in
 * _isChecked and shows only as the dot's color, so toggling never changes the layout. The touch
 * overrides drive it: a press shrinks the dot, and a release or cancel restores it. A release also
 * runs the bound Command and then flips IsChecked. Command and CommandParameter are bindable
 * properties registered in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Xamarin.Forms;
using NControl.Abstractions;
using NGraphics;
using AlsaRex.Helpers;
using Color = Xamarin.Forms.Color;
using Point = NGraphics.Point;

namespace AlsaRex.Controls
{
	public class CheckerAwesome : NControlView
	{
		/// <summary>
		/// Text label whose Text and FontSize are exposed through the wrapper properties below.
		/// </summary>
		readonly ExtendedLabel _label;
		/// <summary>
		/// The dot, drawn in PageBack when checked and transparent when not; it is also the view
		/// the touch handlers scale.
		/// </summary>
		readonly FontAwesomeLabel _awesomeChar;
		bool _isChecked;

		public static BindableProperty CommandProperty;
		public static BindableProperty CommandParameterProperty;

		public CheckerAwesome(Color color, string text, string awesomeChar, bool isChecked = false, string linkText = null, string link = null  )
		{
			HeightRequest = Design.DH;			

			// Set before _awesomeChar is built, because its initializer reads IsChecked to pick
			// the dot's first color.
			_isChecked = isChecked;

			_label = new ExtendedLabel
			{
				Text = text,
				TextColor = color,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};

			_awesomeChar = new FontAwesomeLabel
			{
				TextColor = IsChecked ? Design.PageBack : Color.Transparent,
				Text = "•",

				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))+2
			};

			var whiteSquare = new FontAwesomeLabel
			{
				TextColor = Design.White,
				Text = FontAwesomeLabel.FASquare,

				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
			};
			
			var borderSquare = new FontAwesomeLabel
			{
				TextColor = Design.ButtonBorder,
				Text = FontAwesomeLabel.FASquare,

				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))+2

			};
			
			// The Grid stacks its children in order: borderSquare in ButtonBorder, 2 units larger, then
			// the whiteSquare over it, which leaves a border. The dot is drawn on top.
			StackLayout Buttons = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = Design.DP,
				HorizontalOptions = LayoutOptions.Center,
				Children = {
					new Grid{ 
						Children ={ borderSquare, whiteSquare, _awesomeChar }
					},
					_label
				}
			};

			// The link label is added only when linkText is given. Each tap builds a Uri from
			// link and opens it.
			if(linkText != null)
			{
				var forLabel = new ExtendedLabel
				{
					Text = linkText,
					TextColor = color,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					IsUnderlined = true
				};
				// link is parsed only when the label is tapped, so a null or malformed link
				// surfaces at tap time rather than at construction.
				forLabel.GestureRecognizers.Add(new TapGestureRecognizer{ Command = new Command(() => { Device.OpenUri(new Uri(link)); }) });
				Buttons.Children.Add(forLabel);
			}

			Content = Buttons;
		}
							
		/// <summary>
		/// Registers both bindable properties once for the type; each change callback writes the
		/// new value back through the matching CLR property.
		/// </summary>
		static CheckerAwesome()
		{
			CommandProperty = BindableProperty.Create<CheckerAwesome, ICommand>(p => p.Command, default(ICommand), Xamarin.Forms.BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { var ctrl = (CheckerAwesome)bindable; ctrl.Command = (ICommand)newValue;});
			CommandParameterProperty = BindableProperty.Create<CheckerAwesome, object>(p => p.CommandParameter, default(object), Xamarin.Forms.BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => { var ctrl = (CheckerAwesome)bindable; ctrl.CommandParameter = newValue;});
		}

		public bool IsChecked
		{
			get{ return _isChecked; }
			set
			{
				_isChecked = value; 
				_awesomeChar.TextColor = value ? Design.PageBack : Color.Transparent;
			}
		}

		public ICommand Command 
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value);}
		}

		public object CommandParameter 
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value);}
		}

		public string Text
		{
			get{ return _label.Text; }
			set{_label.Text = value; }
		}

		public double FontSize
		{
			get{ return _label.FontSize; } 
			set{ _label.FontSize = value; }
		}

		public override bool TouchesBegan(IEnumerable<Point> points)
		{
			base.TouchesBegan (points);

			// Shrinks the dot to 80% over 65 ms as press feedback; TouchesEnded and
			// TouchesCancelled scale it back to 1.
			_awesomeChar.ScaleTo(0.8, 65, Easing.CubicInOut);

			return true;									 
		}

		public override bool TouchesCancelled (IEnumerable<Point> points)
		{
			base.TouchesCancelled (points);
			_awesomeChar.ScaleTo(1, 65, Easing.CubicInOut);

			return true;
		}

		public override bool TouchesEnded(IEnumerable<Point> points)
		{
			base.TouchesEnded (points);

			_awesomeChar.ScaleTo(1, 65, Easing.CubicInOut);

			// The command runs before the toggle below, so it sees the state from before this tap:
			// tapping an unchecked box reaches here with IsChecked still false. When the command
			// can't execute it is skipped, but the box still toggles.
			if (Command != null && Command.CanExecute(CommandParameter))
				Command.Execute (CommandParameter);

			IsChecked = !IsChecked;

			return true;
		}
	}
}
