/*
 * Hosts a full-screen map with four slide-up panels (one unit, the unit list, the user, news) and
 * a bottom bar of five circle buttons, all placed in the inherited Rl layout. UpdateViews is the
 * single switch: it marks one view active, hides the other panels, syncs button selection and
 * forces a relayout so the panels' constraints read their new IsHidden values. The constructor
 * registers the page in ProgramData.PMap and builds the views. It wires swipe-down and button
 * commands back to UpdateViews, starts a timer that calls vMap.GetUnitsUpdate, and may open
 * notifications once if a saved setting asks for it. Back returns to the map first; pressed on the
 * map, it clears the current user and pops the page.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.ViewModel;
using AlsaRex.Views;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

#endregion

namespace AlsaRex.Pages
{
    public class PageMap : PageRoot
    {
        public readonly ViewMap vMap;
        public readonly ViewUnit vUnit;
        private readonly ViewUnits _vUnits;
        private readonly ViewUser _vUser;
        private readonly ViewNewsAndMessages _vMessages;

        /// <summary>
        /// Order matters: each button's index here sets its horizontal slot in the bar, and the
        /// count divides the bar width.
        /// </summary>
        private readonly List<ViewCircleButton> _buttons;

        public readonly ViewCircleButton bMap;
        public readonly ViewCircleButton bCar;
        public readonly ViewCircleButton bCars;
        public readonly ViewCircleButton bNews;
        public readonly ViewCircleButton bSettings;

        /// <summary>
        /// A static initializer runs once, so this takes Design.DH as it is when the class is first
        /// used; the bar's layout constraints read it on every layout pass.
        /// </summary>
        public static double ButtonBarHeight = Design.DH * 1.5;

        /// <summary>
        /// Fraction of Rl's height an open panel covers: at 1 an open panel starts at
        /// height*(1-1)=0 and spans the full height; at 0.5 it would fill the lower half.
        /// </summary>
        public static double ExpKoef = 1;

        public PageMap()
        {
            Indicator.Color = Design.ButtonText;
            // Assigned before any child view is built, so calls through ProgramData.PMap during
            // construction already find this page.
            ProgramData.PMap = this;
            // Before the map: its first refresh may call SortUnits while this constructor runs.
            _vUnits = new ViewUnits();

            // Centres on the selected unit's last position when both exist; with no selected unit
            // or no LastPos it uses the fixed fallback position, always with a 2 km radius.
            if (ProgramData.SelectedUnit == null)
                vMap = new ViewMap(MapModes.SingleUnit, MapSpan.FromCenterAndRadius(new Position(55.75, 37.61), Distance.FromKilometers(2)));
            else
                vMap = new ViewMap(MapModes.SingleUnit, MapSpan.FromCenterAndRadius(ProgramData.SelectedUnit.LastPos != null ? new Position(ProgramData.SelectedUnit.LastPos.Latitude, ProgramData.SelectedUnit.LastPos.Longitude) : new Position(55.75, 37.61), Distance.FromKilometers(2)));

            _vUser = new ViewUser();
            _vMessages = new ViewNewsAndMessages();
            vUnit = new ViewUnit();

            // Swiping any panel down closes it and returns to the map.
            _vUnits.Swiped +=d =>{if (d == SwipeDirections.Down) UpdateViews(Views.Map);};
            _vUser.Swiped +=d =>{if (d == SwipeDirections.Down) UpdateViews(Views.Map);};
            _vMessages.Swiped +=d =>{if (d == SwipeDirections.Down) UpdateViews(Views.Map);};
            vUnit.Swiped += d =>{if (d == SwipeDirections.Down) UpdateViews(Views.Map);};

            _buttons = new List<ViewCircleButton>();

            var buttonsLayout = new RelativeLayout();
            // Pressing the map button while the map is already active toggles the map's own
            // buttons instead of switching views; o is cast to ViewCircleButton, so the command
            // must receive the button as its parameter.
            bMap = new ViewCircleButton("map", "close_on") { Command = new Command(o =>
            {
                if (((ViewCircleButton)o).IsSelected)
                    vMap.HideButtons(!vMap.ButtonsHide);
                else
                    UpdateViews(Views.Map);
            })};

            // The other four buttons toggle: pressing the selected one returns to the map,
            // pressing an unselected one opens its panel.
            bCar = new ViewCircleButton("car", "") { Command = new Command(o => UpdateViews(((ViewCircleButton)o).IsSelected ? Views.Map : Views.Unit)) };
            bCars = new ViewCircleButton("cars", "") { Command = new Command(o => UpdateViews(((ViewCircleButton)o).IsSelected ? Views.Map : Views.Units)) };
            bNews = new ViewCircleButton("news", "") { Command = new Command(o => UpdateViews(((ViewCircleButton)o).IsSelected ? Views.Map : Views.News)) };
            bSettings = new ViewCircleButton("user", "") { Command = new Command(o => UpdateViews(((ViewCircleButton)o).IsSelected ? Views.Map : Views.Settings)) };

            // Add order fixes the left-to-right order in the bar: map, car, cars, news, user.
            _buttons.Add(bMap);
            _buttons.Add(bCar);
            _buttons.Add(bCars);
            _buttons.Add(bNews);
            _buttons.Add(bSettings);

            // Sets the initial hidden and selected states before any child is in Rl, so the
            // relayout it forces has nothing to place yet.
            UpdateViews(Views.Map);

            // Shared by all X constraints and rewritten on each evaluation; each lambda reads it
            // only after setting it.
            double bSize = 0;

            foreach (var vcb in _buttons)
                buttonsLayout.Children.Add(vcb,
                                           Constraint.RelativeToParent(p =>
                                                                       {
                                                                           // Example: width 500, DP 10, bar height 60 gives
                                                                           // bSize = 480/5 = 96; the button at index 2 gets X =
                                                                           // 20 + 192 + (96 - 60)/2 = 230 and side 60 - 20 =
                                                                           // 40.
                                                                           bSize = (p.Width - Design.DP*2)/_buttons.Count;
                                                                           return 2*Design.DP + bSize*_buttons.IndexOf(vcb) +
                                                                                  (bSize - p.Height)/2;
                                                                       }),
                                           Constraint.RelativeToParent(p => Design.DP),
                                           Constraint.RelativeToParent(p => p.Height - 2*Design.DP),
                                           Constraint.RelativeToParent(p => p.Height - 2*Design.DP));

            // The map fills Rl; as a side effect, its X constraint stores Rl's height in
            // Design.MapHeight on every layout pass.
            Rl.Children.Add(vMap,
                            Constraint.RelativeToParent(p =>
                                                        {
                                                            Design.MapHeight = p.Height;
                                                            return 0;
                                                        }),
                            Constraint.RelativeToParent(p => 0),
                            Constraint.RelativeToParent(p => p.Width),
                            Constraint.RelativeToParent(p => p.Height));

            // Panels are added after the map, so they draw over it. A hidden panel sits at Y =
            // height with zero height. An open one starts at height*(1 - ExpKoef) and is
            // height*ExpKoef tall; with ExpKoef 1 and Rl 700 high, it covers 0 to 700.
            Rl.Children.Add(vUnit,
                            Constraint.RelativeToParent(p => 0),
                            Constraint.RelativeToParent(p => vUnit.IsHidden ? p.Height - 0 : p.Height * (1 - ExpKoef)),
                            Constraint.RelativeToParent(p => p.Width),
                            Constraint.RelativeToParent(p => vUnit.IsHidden ? 0 : p.Height * ExpKoef - 0));

            Rl.Children.Add(_vUnits,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => _vUnits.IsHidden ? p.Height - 0 : p.Height * (1 - ExpKoef)),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => _vUnits.IsHidden ? 0 : p.Height * ExpKoef - 0));

            Rl.Children.Add(_vUser,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => _vUser.IsHidden ? p.Height - 0 : p.Height * (1 - ExpKoef)),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => _vUser.IsHidden ? 0 : p.Height * ExpKoef - 0));

            Rl.Children.Add(_vMessages,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => _vMessages.IsHidden ? p.Height - 0 : p.Height * (1 - ExpKoef)),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => _vMessages.IsHidden ? 0 : p.Height * ExpKoef - 0));

            // Added last, so the bar stays on top of the map or any open panel, pinned to the
            // bottom ButtonBarHeight of Rl.
            Rl.Children.Add(buttonsLayout,
                            Constraint.RelativeToParent(p => 0),
                            Constraint.RelativeToParent(p => p.Height - ButtonBarHeight),
                            Constraint.RelativeToParent(p => p.Width),
                            Constraint.RelativeToParent(p => ButtonBarHeight));

            // A "ClearHistory" message from any ViewHistory redraws the map in single-unit mode.
            MessagingCenter.Subscribe<ViewHistory>(this, "ClearHistory", v => vMap.UpdateMap(MapModes.SingleUnit), null);

            // Interval is the current user's RefreshTime in seconds, or 10 with no user, read once
            // here. Device.StartTimer keeps repeating only while GetUnitsUpdate returns true.
            Device.StartTimer(TimeSpan.FromSeconds(ProgramData.CurrUser != null ? ProgramData.CurrUser.Settings.RefreshTime : 10), vMap.GetUnitsUpdate);

            if (ProgramData.Settings.OpenNotifications)
            {
                // The flag is cleared and saved before showing, so one set flag opens
                // notifications once. ShowNotifications is queued to the main thread rather than
                // called inline.
                ProgramData.Settings.OpenNotifications = false;
                ProgramData.SaveSettings();
                Device.BeginInvokeOnMainThread(ShowNotifications);

            }
        }

        /// <summary>
        /// The as-cast result is used without a null check, so _vUnits' BindingContext must be a
        /// ViewModelUnits.
        /// </summary>
        public void AddNewUnit(Unit unit)
        {
            (_vUnits.BindingContext as ViewModelUnits).AddUnit(unit);
        }
        public void SortUnits()
        {
            (_vUnits.BindingContext as ViewModelUnits).SortUnits();
        }
        /// <summary>
        /// Exactly one button ends up selected; for Views.Map all four panels are hidden.
        /// </summary>
        public void UpdateViews(Views activeView)
        {
            // The map's own buttons are hidden on every switch, including a switch back to the
            // map.
            vMap.HideButtons(true);

            vUnit.IsHidden = !(activeView == Views.Unit);
            _vUnits.IsHidden = !(activeView == Views.Units);
            _vMessages.IsHidden = !(activeView == Views.News);
            _vUser.IsHidden = !(activeView == Views.Settings);

            bMap.IsSelected = activeView == Views.Map;
            bCar.IsSelected = activeView == Views.Unit;
            bCars.IsSelected = activeView == Views.Units;
            bNews.IsSelected = activeView == Views.News;
            bSettings.IsSelected = activeView == Views.Settings;

            if (activeView == Views.Map) bMap.SetExtraImageVisible();
            // The unit panel's caps are refreshed each time it opens, as well as in OnAppearing.
            if (activeView == Views.Unit) vUnit.UpdateCaps();

            // Needed because the panel constraints read IsHidden only when layout runs; without it
            // panels would keep their old positions.
            Rl.ForceLayout();

            // Runs on a background task that is not awaited, so UpdateViews returns at once and an
            // exception there is not seen by the caller.
            Task.Run(async () =>
            {
                if (activeView == Views.News)
                    await HttpRest.SetNotificationsReaded();
            });

        }

        /// <summary>
        /// Opens the news panel first, then has it show notifications.
        /// </summary>
        public void ShowNotifications()
        {
            UpdateViews(Views.News);
            _vMessages.ShowNotifications();

        }

        /// <summary>
        /// Back first collapses any open panel and consumes the press. From the map it clears the
        /// current user, turns off the map's active mode and starts an un-awaited pop. Returning
        /// true suppresses the default back handling in both cases.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!bMap.IsSelected)
            {
                UpdateViews(Views.Map);
                return true;
            }

            ProgramData.CurrUser = null;
            vMap.IsActiveMode = false;
            Navigation.PopAsync();

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Settings are saved every time the page leaves the screen.
            ProgramData.SaveSettings();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vUnit.UpdateCaps();
        }

        public enum Views
        {
            Map,
            Unit,
            Units,
            News,
            Settings
        }
    }
}
