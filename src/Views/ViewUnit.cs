/*
 * Builds a unit screen with a title bar, a unit summary bound to the selected unit, and three tab
 * buttons that switch between capabilities, history and commands panes stacked in one area below
 * them. Clicking a button marks only that button selected and shows only its pane. UpdateCaps
 * rebinds the summary to ProgramData.SelectedUnit and refreshes the capabilities and commands
 * panes, but not the history pane, which is exposed publicly instead.
 */
using System;
using AlsaRex.Controls;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Views
{
	public class ViewUnit : ViewGestures
	{
		/// <summary>
		/// Unlike the other two panes this one is public, and it starts hidden.
		/// </summary>
		public readonly ViewHistory VHistory;

		private readonly ViewCapabilities _vCaps;
		private readonly ViewCommands _vCommands;
		private readonly UnitTemplate _vUnit;

		public ViewUnit ()
		{
			BackgroundColor = Design.ExpandableBack;

			// Title font is the platform's Large size on tablets and Medium elsewhere, reduced by
			// 2.
			var l = new ExtendedLabel
			{
				FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Medium, typeof(Label)) - 2,
				VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Design.ButtonText, BackgroundColor = Design.TitleBack,
				Text = AppResources.TitleUnit
			};

			_vUnit = new UnitTemplate(true);
			_vCaps = new ViewCapabilities();
			VHistory = new ViewHistory {IsVisible = false};
			_vCommands = new ViewCommands {IsVisible = false};

			// The starting state matches the panes: only the capabilities button is selected and
			// only _vCaps is visible.
			var bCaps = new SelectableButton(true, TextAlignment.Center) { Text = AppResources.TitleCapabilities };
			var bHistory = new SelectableButton(false, TextAlignment.Center) { Text = AppResources.TitleHistory };
			var bCommands = new SelectableButton(false, TextAlignment.Center) { Text = AppResources.TitleCommands };

			// Each of the three handlers sets exactly one button selected and one pane visible,
			// which keeps the tabs mutually exclusive; adding a tab means adding its lines to
			// every handler.
			bCaps.Clicked += (s, e) =>
			{
				bCaps.IsSelected = true;
				bHistory.IsSelected = false;
				bCommands.IsSelected = false;
				_vCaps.IsVisible = true;
				VHistory.IsVisible = false;
				_vCommands.IsVisible = false;
			};

			bHistory.Clicked += (s, e) =>
			{
				bCaps.IsSelected = false;
				bHistory.IsSelected = true;
				bCommands.IsSelected = false;
				_vCaps.IsVisible = false;
				VHistory.IsVisible = true;
				_vCommands.IsVisible = false;
			};

			bCommands.Clicked += (s, e) =>
			{
				bCaps.IsSelected = false;
				bHistory.IsSelected = false;
				bCommands.IsSelected = true;
				_vCaps.IsVisible = false;
				VHistory.IsVisible = false;
				_vCommands.IsVisible = true;
			};

			Children.Add(l, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => Design.DH));
			// The summary spans y from DH to 3·DH, so the title and summary fill three DH rows
			// above the buttons.
			Children.Add(_vUnit.View, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => Design.DH), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => Design.DH * 2));

			// The buttons split the width into thirds with DP margins: for width 300 and DP 5,
			// each is 90 wide at x 5, 105 and 205, leaving a gap of 10 between them.
			Children.Add(bCaps, Constraint.RelativeToParent(p => Design.DP), Constraint.RelativeToParent(p => Design.DH * 3 + Design.DP), Constraint.RelativeToParent(p => p.Width / 3 - 2 * Design.DP), Constraint.RelativeToParent(p => Design.DH));
			Children.Add(bHistory, Constraint.RelativeToParent(p => p.Width / 3 + Design.DP), Constraint.RelativeToParent(p => Design.DH * 3 + Design.DP), Constraint.RelativeToParent(p => p.Width / 3 - 2 * Design.DP), Constraint.RelativeToParent(p => Design.DH));
			Children.Add(bCommands, Constraint.RelativeToParent(p => p.Width * 2 / 3 + Design.DP), Constraint.RelativeToParent(p => Design.DH * 3 + Design.DP), Constraint.RelativeToParent(p => p.Width / 3 - 2 * Design.DP), Constraint.RelativeToParent(p => Design.DH));

			// Positioned under the bCaps button row, so all three tab panes begin directly below
			// the buttons; height leaves room for four DH rows (title, two-row summary, buttons)
			// plus PageMap.ButtonBarHeight.
			Children.Add(_vCaps, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(bCaps, (p, v) => v.Height + v.Y), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - Design.DH * 4 - PageMap.ButtonBarHeight));
			Children.Add(VHistory, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(bCaps, (p, v) => v.Height + v.Y), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - Design.DH * 4 - PageMap.ButtonBarHeight));
			Children.Add(_vCommands, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(bCaps, (p, v) => v.Height + v.Y), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - Design.DH * 4 - PageMap.ButtonBarHeight));
		}

		public void UpdateCaps ()
		{
			try
			{
				// The binding is set before the panes refresh; if any step throws, the remaining
				// steps are skipped and the exception does not reach the caller.
				_vUnit.BindingContext = ProgramData.SelectedUnit;
				_vCaps.UpdateCaps();
				_vCommands.UpdateCommands();
			}
			catch (Exception) { }
		}
	}
}
