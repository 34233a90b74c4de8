/*
 * Builds the units panel: a title strip, a search entry with a clear button, and a list of the
 * view model's units. A busy indicator shows and spins while IsBusy is set. Typing filters the
 * units through ViewModelUnits.FilterUnits. Tapping a unit that has a last position stores its id
 * in the settings and switches the shared map to single-unit mode. Every child is placed by
 * parent-relative constraints, stacked from the top in multiples of Design.DH and Design.DP.
 */
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using AlsaRex.Views;
using Xamarin.Forms;
using AlsaRex.ViewModel;


namespace AlsaRex.Controls
{
    public class ViewUnits : ViewGestures
    {
        /// <summary>
        /// Casts the current context, so this is null until the constructor assigns a
        /// ViewModelUnits.
        /// </summary>
        private ViewModelUnits ViewModel { get { return BindingContext as ViewModelUnits; } }

        /// <summary>
        /// Kept as a field so the selection handler can clear the list's selection.
        /// </summary>
        private readonly ListView lUnits;

        public ViewUnits()
        {
            BackgroundColor = Design.ExpandableBack;

            // This must come first: the bindings and ItemsSource below read ViewModel, and
            // ViewModel.Units would throw if the context were still unset.
            BindingContext = new ViewModelUnits();

            var aIndicator = new ActivityIndicator
            {
                Color = Design.ControlText,
                IsEnabled = true,
            };
            aIndicator.SetBinding(IsVisibleProperty, nameof(ViewModel.IsBusy));
            aIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ViewModel.IsBusy));


            var lName = new ExtendedLabel()
            {
                FontSize =
                    Device.GetNamedSize((Device.Idiom == TargetIdiom.Tablet)? NamedSize.Large : NamedSize.Medium, typeof (Label))- 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Design.ButtonText,
                BackgroundColor = Design.TitleBack,
                Text = AppResources.TitleUnits,
            };
            lUnits = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Design.ButtonTextLight.MultiplyAlpha(0.5),
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => new UnitTemplate(false)),
                ItemsSource = ViewModel.Units
            };

            lUnits.ItemSelected += (s, e) =>
            {
                // An exception in any step below ends the handler without being reported.
                try
                {
                    // Clearing SelectedItem further down raises ItemSelected again with a null
                    // item, and that call returns here.
                    if (e.SelectedItem == null)
                    {
                        return;
                    }
                    var unit = e.SelectedItem as Unit;

                    // A unit with no last position is ignored and stays selected.
                    if (unit == null || unit.LastPos == null)
                    {
                        return;
                    }
                    
                    ProgramData.Settings.SelectedUnitId = unit.Id;
                    // Deselecting lets a second tap on the same unit raise the event again.
                    lUnits.SelectedItem= null;  
                    ProgramData.PMap.vMap.UpdateMap(MapModes.SingleUnit);
                }
                catch
                {
                }

            };


            var eSearch = new ExtendedEntry
            {
                Placeholder = AppResources.TitleSearch,
            };
            eSearch.TextChanged += (s, e)=>
            {
                // Runs on every change, including the empty text set by the clear button.
                ViewModel.FilterUnits(e.NewTextValue);
            };

            var bClear = new ViewCircleButtonLite("zoomIn", 45)
            {
                Command = new Command(()=>
                {
                    // Focus is dropped first. Setting empty text then raises TextChanged, so the
                    // filter runs again with an empty string.
                    eSearch.Unfocus();
                    eSearch.Text = "";
                })
            };

            Children.Add(lName,
                Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => Design.DH)
                );

            Children.Add(new Image
            {
                Aspect = Aspect.Fill,
                Source = "shadowUp"
            },
                Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => Design.DH), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => Design.DPshadow)
                );

            // Background strip behind the search row, running from DH down to 2*DH + 2*DP, where
            // the list begins.
            Children.Add(new BoxView()
            {
                BackgroundColor = Design.UnitBack
            },
                Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => Design.DH), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => Design.DH + Design.DP * 2)
                );


            // The width leaves room for the DH-wide clear button and three DP gaps. With a width
            // of 300, DH 40 and DP 8, the entry spans 8 to 244 and the button 252 to 292.
            Children.Add(eSearch,
                Constraint.RelativeToParent(p => Design.DP), Constraint.RelativeToParent(p => Design.DH + Design.DP), Constraint.RelativeToParent(p => p.Width - Design.DH - 3 * Design.DP), Constraint.RelativeToParent(p => Design.DH)
                );


            Children.Add(bClear,
                Constraint.RelativeToParent(p => p.Width - Design.DH - Design.DP), Constraint.RelativeToParent(p => Design.DH + Design.DP), Constraint.RelativeToParent(p => Design.DH), Constraint.RelativeToParent(p => Design.DH)
                );

            // Sits below the title and the search strip, each DH tall plus padding. The height
            // also subtracts PageMap.ButtonBarHeight so the list stops short of the bottom.
            Children.Add(lUnits, Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => Design.DH * 2 + Design.DP * 2), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - Design.DH*2 - PageMap.ButtonBarHeight - 2*Design.DP));
            
            
        }
}
}
