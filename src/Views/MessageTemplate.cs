/*
 * A list cell that shows one PushMessage. Its top row holds the title/date and the short text,
 * next to a round arrow button. An indented row below holds the long text and is shown only while
 * the message's Selected is true. The button switches the map to the message's unit, and a tap
 * makes the cell re-measure its height.
 */
using Xamarin.Forms;

using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;

namespace AlsaRex.Views
{
	/// <summary>
	/// Message template.
	/// </summary>
    public class MessageTemplate : ViewCell
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="AlsaRex.Views.MessageTemplate"/> class.
		/// </summary>
		public MessageTemplate()
		{
			// Tail truncation cuts an overlong short text at its end, so the top row keeps the
			// fixed height given to the text stack.
			Label shortMessage = new ExtendedLabel 
			{ 
				TextColor = Design.ButtonTextLight,
				HorizontalTextAlignment = TextAlignment.Start, 
				HorizontalOptions=LayoutOptions.FillAndExpand, 
				VerticalOptions=LayoutOptions.FillAndExpand,
				FontSize=Device.GetNamedSize (NamedSize.Small, typeof(Label)), 
				LineBreakMode = LineBreakMode.TailTruncation
			};
			Label titleDate = new ExtendedLabel 
			{
				TextColor = Design.ButtonTextLight, 
				HorizontalTextAlignment=TextAlignment.Start, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions=LayoutOptions.FillAndExpand,
				FontSize=Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			Label longMessage = new ExtendedLabel 
			{
				HorizontalTextAlignment=TextAlignment.Start, 
				VerticalTextAlignment=TextAlignment.Start, 
				FontSize=Device.GetNamedSize (NamedSize.Small, typeof(Label))
			};
			// The button is two thirds of Design.DH on each side, which is smaller than the 1.5 ×
			// DH height of the top row.
			ViewCircleButtonLite buttonShow = new ViewCircleButtonLite ("arrowR", 0) 
			{ 
				HeightRequest = Design.DH * 2 / 3d, 
				WidthRequest = Design.DH * 2 / 3d, 
				Command=new Command(()=>
				{
					// The button does nothing unless the cell is bound to a PushMessage that
					// carries a unit id.
					if (BindingContext as PushMessage == null || !(BindingContext as PushMessage).UnitId.HasValue)
						return;
					// The unit id is stored in the settings before the map view is brought up and
					// redrawn in single-unit mode.
					ProgramData.Settings.SelectedUnitId = (BindingContext as PushMessage).UnitId.Value;
					ProgramData.PMap.UpdateViews(PageMap.Views.Map);
					ProgramData.PMap.vMap.UpdateMap(MapModes.SingleUnit);
				})
			};
			titleDate.SetBinding (Label.FormattedTextProperty, (PushMessage m) => m.TitleDate);
			// The top line is the date and the second line is the short text.
			shortMessage.SetBinding(Label.FormattedTextProperty, (PushMessage m)=>m.ShortMessage);
			longMessage.SetBinding (Label.FormattedTextProperty, (PushMessage m)=>m.LongMessage);
			// ButtonVisible hides the arrow for messages that should not offer a map jump.
			buttonShow.SetBinding (View.IsVisibleProperty, (PushMessage m)=>m.ButtonVisible);
			// The fixed 25-wide BoxView indents the long text under the short one.
			StackLayout longRow = new StackLayout {Spacing = Design.DP, Orientation=StackOrientation.Horizontal, Children = { new BoxView { WidthRequest=25, HorizontalOptions = LayoutOptions.Start }, longMessage }};
			longRow.SetBinding (View.IsVisibleProperty, (PushMessage m)=>m.Selected);
			StackLayout texts = new StackLayout 
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = Design.DP, 
				Orientation=StackOrientation.Vertical, 
				HeightRequest = Design.DH*1.5,
				Children = {titleDate, shortMessage}
			};
			StackLayout topRow = new StackLayout 
			{
				Spacing=Design.DP, 
				Orientation=StackOrientation.Horizontal,
				HeightRequest=Design.DH*1.5,
				Children={texts, buttonShow}
			};
			// Spacing 0 keeps a gap from appearing when the long row is hidden, and the minimum
			// height matches the top row.
			View = new StackLayout 
			{
				Spacing = 0,
				Orientation=StackOrientation.Vertical,
				MinimumHeightRequest = Design.DH*1.5,
				Children ={ topRow, longRow }
			};
		}

		/// <summary>
		/// raised when OnTapped is called (by TapGestureRecognizer)
		/// </summary>
		protected override void OnTapped ()
		{
			base.OnTapped ();
			// Asks the list to re-measure this cell, so its height can follow the long row's
			// visibility when it changes.
			ForceUpdateSize ();
		}
    }
}
