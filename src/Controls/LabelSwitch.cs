/*
 * Row of a left-aligned title and a switch, with an overlay on top that runs Command when tapped.
 * Text and Checked read and write the child label and switch directly. The bindable TextProperty
 * and CheckedProperty push bound values into those same children when the values change. Command
 * is the only property kept in the bindable store.
 */
using System.Windows.Input;

using Xamarin.Forms;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
	public class LabelSwitch : RelativeLayout
	{
		readonly ExtendedLabel lTitle;
		readonly ExtendedSwitch vSwitch;

		public LabelSwitch(string title = "")
		{
			vSwitch = new ExtendedSwitch()
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center
			};

			lTitle = new ExtendedLabel()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,

				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,

				Text = title
			};

			var contentBox = new BoxView();
			// The overlay runs Command with a null parameter and does nothing when no Command is
			// set; the tap itself leaves Checked unchanged.
			contentBox.GestureRecognizers.Add(new TapGestureRecognizer{ Command = new Command( () => { Command?.Execute(null); }) });

			var content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = Design.DP,
				Children =
				{
					lTitle,
					vSwitch,
					new BoxView{ WidthRequest = Design.DP*2 }
				
				}
			};

			Children.Add(content, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
			// Added after content, so it lies over the whole row with the same full-size bounds.
			Children.Add(contentBox, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
		}

		/// <summary>
		/// Serves bindings only: a change copies the new string into the title label, and the "as
		/// LabelSwitch" check skips any other bindable.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create("TextProperty", typeof(string), typeof(LabelSwitch), string.Empty, propertyChanged: (view, oldV, newV) =>
		{  
			var ls = view as LabelSwitch;
			if (ls == null) return;
			ls.lTitle.Text = (string)newV;
			
		});

		public static BindableProperty CheckedProperty = BindableProperty.Create("CheckedProperty", typeof(bool), typeof(LabelSwitch), false, propertyChanged: (view, oldV, newV) =>
		{  
			var ls = view as LabelSwitch;
			if (ls == null) return;
			ls.vSwitch.IsToggled = (bool) newV;
			
		});
		public static BindableProperty CommandProperty = BindableProperty.Create("CommandProperty",typeof(ICommand), typeof(LabelSwitch), null, propertyChanged: (view, oldV, newV) =>
			{ ((LabelSwitch)view).Command = (ICommand)newV; });

		public string Text
		{
			get {return  lTitle.Text; } 
			set {lTitle.Text = value; }

		}

		public bool Checked
		{
			get {return  vSwitch.IsToggled; } 
			set {vSwitch.IsToggled = value; }
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue (CommandProperty); } 
			set { SetValue (CommandProperty, value);}
		}

	}
}
