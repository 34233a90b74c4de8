/*
 * Builds the signed-in user's panel as a constraint-based layout. A title row with the user's full
 * name runs across the top, with a shadow strip under it. The e-mail line, two side-by-side
 * buttons and a settings view follow, each placed relative to the element above it. An exit button
 * sits at the bottom above PageMap.ButtonBarHeight. Exiting clears the current user and the unit
 * list, then returns to the root page.
 */
using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using System;
using Xamarin.Forms;

namespace AlsaRex.Views
{
    public class ViewUser : ViewGestures
    {
        public ViewUser()
        {
         
                BackgroundColor = Design.ExpandableBack;
         
            // Font is the named Large size on tablets and Medium elsewhere, shrunk by 2 so the
            // full name fits the title row.
            var label = new ExtendedLabel() {  FontSize = Device.GetNamedSize(Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Medium, typeof(Label)) - 2, TextColor = Design.ButtonText, BackgroundColor = Design.TitleBack, Text = ProgramData.CurrUser.FullName };
            var Email = new ExtendedLabel() { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), BackgroundColor = Color.Transparent, Text = ProgramData.CurrUser.Email };
            var bpower = new ExtendedButton(TextAlignment.Center) { Text = AppResources.TitleExit };
            bpower.Clicked += OnExitClicked;
            var settings = new ViewSettings() { IsVisible = true };
            var bsettings = new SelectableButton(true, TextAlignment.Center) { Text = AppResources.Settings };
            var bPushMessages = new SelectableButton(false, TextAlignment.Center) { Text = AppResources.TitlePushMessages };
            var bNotifies = new SelectableButton(false, TextAlignment.Center) { Text = AppResources.NewBlockTitle };
            // Pushes the alarms page onto the navigation stack of the page held in
            // ProgramData.PMap, animated, not onto this view's own navigation.
            bPushMessages.Clicked += async (s, e) => { await ProgramData.PMap.Navigation.PushAsync(new PageAlarms(), true); };
            Children.Add(label,
                    Constraint.RelativeToParent(parent => { return 0; }),
                                 Constraint.RelativeToParent(parent => { return 0; }),
                                 Constraint.RelativeToParent(parent => { return parent.Width; }),
                                 Constraint.RelativeToParent(parent => { return Design.DH; }));
            // Shadow strip starts exactly at the title's bottom edge (Design.DH), is full width
            // and is Design.DPshadow tall.
            Children.Add(new Image() { Aspect = Aspect.Fill, Source = "shadowUp" }, Constraint.RelativeToParent(parent => { return 0; }),
                           Constraint.RelativeToParent(parent => { return Design.DH; }),
                           Constraint.RelativeToParent(parent => { return parent.Width; }),
                           Constraint.RelativeToParent(parent => { return Design.DPshadow; }));
            // Y is tied to the title label's measured bottom plus a quarter row, so the e-mail
            // moves if the title height changes.
            Children.Add(Email,
                          Constraint.RelativeToParent(parent => { return Design.DP ; }),
                          Constraint.RelativeToView(label, (parent, v) => { return v.Y + v.Height + Design.DH / 4; }),
                          Constraint.RelativeToParent(parent => { return parent.Width - 2 * Design.DP ; }),
                          Constraint.RelativeToParent(parent => { return Design.DH; }));
            // Two equal buttons share the row: width (W-3DP)/2 leaves DP at each side and DP
            // between; with W=400 and DP=10 each is 185 wide, at x=10 and x=205.
            Children.Add(bPushMessages,
              Constraint.RelativeToParent(parent => { return Design.DP ; }),
              Constraint.RelativeToView(Email, (parent, v) => { return v.Y + v.Height + Design.DP; }),
              Constraint.RelativeToParent(parent => { return (parent.Width - 3 * Design.DP ) / 2; }),
              Constraint.RelativeToParent(parent => { return Design.DH; }));

            // X is one button width plus 2*DP, i.e. the left margin and the gap, so this button
            // ends DP from the right edge.
            Children.Add(bsettings,
            Constraint.RelativeToParent(parent => { return (parent.Width - 3 * Design.DP ) / 2 + 2 * Design.DP; }),
            Constraint.RelativeToView(Email, (parent, v) => { return v.Y + v.Height + Design.DP; }),
            Constraint.RelativeToParent(parent => { return (parent.Width - 3 * Design.DP ) / 2; }),
            Constraint.RelativeToParent(parent => { return Design.DH; }));

            // Height fills the gap between the buttons and the exit button, reserving the exit row
            // (DH + 4*DP) and PageMap.ButtonBarHeight at the bottom; it can go negative on short screens.
            Children.Add(settings,
            Constraint.RelativeToParent(parent => { return Design.DP; }),
            Constraint.RelativeToView(bsettings, (parent,v) => { return v.Height + v.Y + Design.DP; }),
            Constraint.RelativeToParent(parent => {  return parent.Width - 2*Design.DP; }),
            Constraint.RelativeToView(bsettings, (parent, v) => { return parent.Height - (Design.DH + 4 * Design.DP) - PageMap.ButtonBarHeight- (v.Height+v.Y); }));

            // Centred: on tablets x=2W/5 with width W/5; otherwise x=1.5*DH with width W-3*DH,
            // leaving 1.5*DH on each side.
            Children.Add(bpower,
            Constraint.RelativeToParent(parent => { return Design.IsTablet? parent.Width*2/5: Design.DH * 1.5; }),
            Constraint.RelativeToParent(parent => { return parent.Height - (Design.DH + 2 * Design.DP) - PageMap.ButtonBarHeight; }),
            Constraint.RelativeToParent(parent => { return Design.IsTablet? parent.Width * 1 / 5: parent.Width - 2 * Design.DH * 1.5; }),
            Constraint.RelativeToParent(parent => { return Design.DH; }));

        }


        void OnExitClicked(object s, EventArgs e)
        {
            // Clearing the user comes before the pop so pages shown afterwards do not see the old
            // account.
            ProgramData.CurrUser = null;
            // A fresh empty collection replaces the old one; a ViewModelUnits created after this
            // starts empty, since it copies ProgramData.Units when constructed.
            ProgramData.Units = new System.Collections.ObjectModel.ObservableCollection<Unit>();
            // The returned task is not awaited, so the method returns before the navigation
            // finishes.
            Navigation.PopToRootAsync();
        }
       

    }
}
