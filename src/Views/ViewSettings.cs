/*
 * A settings screen with a scrollable column of five check toggles and a button pinned in a strip
 * below it. Each toggle starts from a flag in ProgramData.Settings, flips that flag when pressed,
 * and saves the settings at once. The button pushes a PageBlock onto the map page's navigation
 * stack.
 */
using Xamarin.Forms;

using AlsaRex.Controls;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;

namespace AlsaRex.Views
{
	/// <summary>
	/// View for settings
	/// </summary>
	public class ViewSettings : RelativeLayout
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AlsaRex.Views.ViewSettings"/> class.
		/// </summary>
		public ViewSettings ()
		{
			
			Color color = Design.ButtonText;
			ExtendedButton buttonBlock = new ExtendedButton (TextAlignment.Center) { Text = AppResources.NewBlockTitle };
			CheckerAwesome checkerColorized = new CheckerAwesome (color, AppResources.TitleColorizedTrack, FontAwesomeLabel.FACheck, ProgramData.Settings.ColorizedTrack) { HorizontalOptions = LayoutOptions.Start};
			// The command flips the stored flag itself and does not read the checker's state, so
			// the two stay in step only while nothing else changes the flag.
			checkerColorized.Command = new Command (()=>{ProgramData.Settings.ColorizedTrack = !ProgramData.Settings.ColorizedTrack; ProgramData.SaveSettings();});
			CheckerAwesome checkerSpeedings = new CheckerAwesome (color, AppResources.SettingSpeeding, FontAwesomeLabel.FACheck, ProgramData.Settings.ShowSpeedings) {HorizontalOptions=LayoutOptions.Start};
			checkerSpeedings.Command = new Command (()=>{ProgramData.Settings.ShowSpeedings = !ProgramData.Settings.ShowSpeedings; ProgramData.SaveSettings();});
			CheckerAwesome checkerFuelings = new CheckerAwesome (color, AppResources.SettingFueling, FontAwesomeLabel.FACheck, ProgramData.Settings.ShowFuelings) {HorizontalOptions=LayoutOptions.Start};
			checkerFuelings.Command = new Command(()=>{ProgramData.Settings.ShowFuelings = !ProgramData.Settings.ShowFuelings; ProgramData.SaveSettings();});
			CheckerAwesome checkerParkings = new CheckerAwesome (color, AppResources.SettingParking, FontAwesomeLabel.FACheck, ProgramData.Settings.ShowParkings) {HorizontalOptions=LayoutOptions.Start};
			checkerParkings.Command = new Command(()=>{ProgramData.Settings.ShowParkings = !ProgramData.Settings.ShowParkings; ProgramData.SaveSettings();});
			CheckerAwesome checkerOffences = new CheckerAwesome (color, AppResources.SettingOffence, FontAwesomeLabel.FACheck, ProgramData.Settings.ShowOffences) {HorizontalOptions=LayoutOptions.Start};
			checkerOffences.Command = new Command(()=>{ProgramData.Settings.ShowOffences = !ProgramData.Settings.ShowOffences; ProgramData.SaveSettings();});
			// With no map page there is no navigation stack, so the press is ignored.
			buttonBlock.Clicked += (s, e) => { if (ProgramData.PMap != null) ProgramData.PMap.Navigation.PushAsync(new PageBlock ()); };
			StackLayout content = new StackLayout { Spacing = Design.DP, Children = { checkerColorized, checkerSpeedings, checkerFuelings, checkerParkings, checkerOffences}};
			// The scroll view takes the full width and all height except DH + DP at the bottom,
			// which is left free for the button.
			Children.Add (new ScrollView { Content = content}, Constraint.RelativeToParent (p=>0), Constraint.RelativeToParent(p=>0), Constraint.RelativeToParent (p=>p.Width), Constraint.RelativeToParent ((p)=>p.Height-Design.DH-Design.DP));
			// The button is centred in the bottom strip. On a phone 320 wide with DH 40 and DP 5,
			// x = 60 − 5 = 55 and width = 320 − 120 + 10 = 210, so it ends at 265 and leaves 55 on
			// each side. On a tablet it spans from 0.4 × width − DP to 0.6 × width + DP.
			Children.Add (buttonBlock, Constraint.RelativeToParent(p=>(Design.IsTablet?p.Width*2/5:Design.DH*1.5)-Design.DP), Constraint.RelativeToParent(p=>p.Height-Design.DH-Design.DP), Constraint.RelativeToParent(p=>(Design.IsTablet?p.Width*1/5:p.Width-2*Design.DH*1.5)+2*Design.DP), Constraint.RelativeToParent(p=>Design.DH));
		}
	}
}
