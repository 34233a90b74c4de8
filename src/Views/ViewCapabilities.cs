/*
 * Builds a scrollable status panel for the selected unit. The upper part stacks car pictures and
 * status icons in a RelativeLayout whose size is the panel width by a map-derived height. Each
 * icon's visibility, and the course arrow's rotation, is bound to a LastPos path. Below it,
 * UpdateCaps rebuilds a vertical list of title/value rows, one per capability the unit reports.
 * UpdateCaps also sets the view's BindingContext to ProgramData.SelectedUnit, so every "LastPos.*"
 * path, in both the images and the rows, resolves against that unit. The constructor calls
 * UpdateCaps once, and later calls rebuild the list from scratch.
 */
using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Views
{
    /// <summary>
    /// Every child is placed with constraints expressed as fractions of a 27-unit grid over its
    /// parent, so the picture scales with the view. Children added later are drawn above earlier
    /// ones. That is why the base car and doors go in first and the full-size overlays go in after
    /// the small icons.
    /// </summary>
    public class ViewCapabilities : RelativeLayout
    {
        /// <summary>
        /// Holds the capability rows. UpdateCaps clears and refills it on each call, and the
        /// constructor positions it directly under rlCarImages.
        /// </summary>
        private readonly StackLayout slCapabilities;
        /// <summary>
        /// Canvas for the car picture and its status icons. Its height comes from PageMap and
        /// Design values, not from its content.
        /// </summary>
        private readonly RelativeLayout rlCarImages;
        /// <summary>
        /// Content of the scroll view. It stacks rlCarImages on top and slCapabilities below, so
        /// the two scroll together.
        /// </summary>
        private readonly RelativeLayout rlAll;
        /// <summary>
        /// Kept as a field so UpdateCaps can force it to re-measure after the row count changes.
        /// </summary>
        private readonly ScrollView svCaps;
        public ViewCapabilities()
        {
            rlAll = new RelativeLayout();
            rlCarImages = new RelativeLayout();
            // Base car and door layers use the shared full-size placement in GetImage. They are
            // added first so every later icon draws on top of them.
            GetImage(rlCarImages, "car","Car_Base_Vis");
            GetImage(rlCarImages, "car_doors","Car_Base_Doors");
            // The six GPS-level images that follow share one cell in the bottom-right corner,
            // spanning grid units 21 to 25 on both axes. With a 270-wide parent this gives x =
            // 270*21/27 = 210 and width = 270*4/27 = 40. Which picture shows depends only on the
            // LastPos flags. If more than one flag is true, they overlap and the one added last is
            // on top.
            var CarGpsLowPanic = new ExtendedImage
            {
                Source = "car_gps_low_panic",
                Aspect = Aspect.AspectFit
            };
            // IsVisible follows the bound LastPos flag, so the image hides whenever that property
            // is false.
            CarGpsLowPanic.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_Low_Panic");
            rlCarImages.Children.Add(CarGpsLowPanic,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGpsLow = new ExtendedImage
            {
                Source = "car_gps_low",
                Aspect = Aspect.AspectFit
            };
            CarGpsLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_Low");
            rlCarImages.Children.Add(CarGpsLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGpsMiddleLow = new ExtendedImage
            {
                Source = "car_gps_middle_low",
                Aspect = Aspect.AspectFit
            };
            CarGpsMiddleLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_Middle_Low");
            rlCarImages.Children.Add(CarGpsMiddleLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGpsMiddle = new ExtendedImage
            {
                Source = "car_gps_middle",
                Aspect = Aspect.AspectFit
            };
            CarGpsMiddle.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_Middle");
            rlCarImages.Children.Add(CarGpsMiddle,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGpsHighLow = new ExtendedImage
            {
                Source = "car_gps_high_low",
                Aspect = Aspect.AspectFit
            };
            CarGpsHighLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_High_Low");
            rlCarImages.Children.Add(CarGpsHighLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGpsHigh = new ExtendedImage
            {
                Source = "car_gps_high",
                Aspect = Aspect.AspectFit
            };
            CarGpsHigh.SetBinding(IsVisibleProperty, "LastPos.Car_Gps_High");
            rlCarImages.Children.Add(CarGpsHigh,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            // The GSM-level images use the same 4x4 cell size as the GPS set but start at column 2
            // instead of 21. That puts them in the bottom-left corner, mirroring the GPS icons.
            var CarGsmEmpty = new ExtendedImage
            {
                Source = "car_gsm_empty",
                Aspect = Aspect.AspectFit
            };
            CarGsmEmpty.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_Empty");
            rlCarImages.Children.Add(CarGsmEmpty,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGsmLow = new ExtendedImage
            {
                Source = "car_gsm_low",
                Aspect = Aspect.AspectFit
            };
            CarGsmLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_Low");
            rlCarImages.Children.Add(CarGsmLow,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGsmMiddleLow = new ExtendedImage
            {
                Source = "car_gsm_middle_low",
                Aspect = Aspect.AspectFit
            };
            CarGsmMiddleLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_Middle_Low");
            rlCarImages.Children.Add(CarGsmMiddleLow,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGsmMiddle = new ExtendedImage
            {
                Source = "car_gsm_middle",
                Aspect = Aspect.AspectFit
            };
            CarGsmMiddle.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_Middle");
            rlCarImages.Children.Add(CarGsmMiddle,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGsmHighLow = new ExtendedImage
            {
                Source = "car_gsm_high_low",
                Aspect = Aspect.AspectFit
            };
            CarGsmHighLow.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_High_Low");
            rlCarImages.Children.Add(CarGsmHighLow,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarGsmHigh = new ExtendedImage
            {
                Source = "car_gsm_high",
                Aspect = Aspect.AspectFit
            };
            CarGsmHigh.SetBinding(IsVisibleProperty, "LastPos.Car_Gsm_High");
            rlCarImages.Children.Add(CarGsmHigh,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 21 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            // The battery-level images sit at column 21, row 3, in the top-right corner. All five
            // share that cell and are told apart only by their visibility bindings.
            var CarBatteryLowPanic = new ExtendedImage
            {
                Source = "car_battery_low_panic",
                Aspect = Aspect.AspectFit
            };
            CarBatteryLowPanic.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_Low_Panic");
            rlCarImages.Children.Add(CarBatteryLowPanic,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var carBatteryLow = new ExtendedImage
            {
                Source = "car_battery_low",
                Aspect = Aspect.AspectFit
            };
            carBatteryLow.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_Low");
            rlCarImages.Children.Add(carBatteryLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var carBatteryMiddleLow = new ExtendedImage
            {
                Source = "car_battery_middle_low",
                Aspect = Aspect.AspectFit
            };
            carBatteryMiddleLow.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_Middle_Low");
            rlCarImages.Children.Add(carBatteryMiddleLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var carBatteryMiddle = new ExtendedImage
            {
                Source = "car_battery_middle",
                Aspect = Aspect.AspectFit
            };
            carBatteryMiddle.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_Middle");
            rlCarImages.Children.Add(carBatteryMiddle,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var carBatteryHighLow = new ExtendedImage
            {
                Source = "car_battery_high_low",
                Aspect = Aspect.AspectFit
            };
            carBatteryHighLow.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_High_Low");
            rlCarImages.Children.Add(carBatteryHighLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var carBatteryHigh = new ExtendedImage
            {
                Source = "car_battery_high",
                Aspect = Aspect.AspectFit
            };
            carBatteryHigh.SetBinding(IsVisibleProperty, "LastPos.Car_Battery_High");
            rlCarImages.Children.Add(carBatteryHigh,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            // The power-level images share one 4x4 cell at column 21, row 13, midway down the
            // right edge between the battery and GPS cells.
            var CarPowerLowPanic = new ExtendedImage
            {
                Source = "car_power_low_panic",
                Aspect = Aspect.AspectFit
            };
            CarPowerLowPanic.SetBinding(IsVisibleProperty, "LastPos.Car_Power_Low_Panic");
            rlCarImages.Children.Add(CarPowerLowPanic,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 13 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarPowerLow = new ExtendedImage
            {
                Source = "car_power_low",
                Aspect = Aspect.AspectFit
            };
            CarPowerLow.SetBinding(IsVisibleProperty, "LastPos.Car_Power_Low");
            rlCarImages.Children.Add(CarPowerLow,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 13 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarPowerMiddle = new ExtendedImage
            {
                Source = "car_power_middle",
                Aspect = Aspect.AspectFit
            };
            CarPowerMiddle.SetBinding(IsVisibleProperty, "LastPos.Car_Power_Middle");
            rlCarImages.Children.Add(CarPowerMiddle,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 13 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarPowerHigh = new ExtendedImage
            {
                Source = "car_power_high",
                Aspect = Aspect.AspectFit
            };
            CarPowerHigh.SetBinding(IsVisibleProperty, "LastPos.Car_Power_High");
            rlCarImages.Children.Add(CarPowerHigh,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 13 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            var CarPowerHighOver = new ExtendedImage
            {
                Source = "car_power_high_over",
                Aspect = Aspect.AspectFit
            };
            CarPowerHighOver.SetBinding(IsVisibleProperty, "LastPos.Car_Power_High_Over");
            rlCarImages.Children.Add(CarPowerHighOver,
                Constraint.RelativeToParent(p => p.Width * 21 / 27),
                Constraint.RelativeToParent(p => p.Height * 13 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            // The ignition images are 4 units wide starting at column 11.5, so their centre is at
            // 11.5 + 2 = 13.5, the horizontal middle of the 27-unit grid. They are 5 units tall,
            // one more than the corner icons. The on, off and blocked states share this cell.
            var CarIgnitionOn = new ExtendedImage
            {
                Source = "car_ignition_on",
                Aspect = Aspect.AspectFit
            };
            CarIgnitionOn.SetBinding(IsVisibleProperty, "LastPos.Car_Ignition_On");
            rlCarImages.Children.Add(CarIgnitionOn,
                Constraint.RelativeToParent(p => p.Width * 11.5 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27)
            );
            var CarIgnitionOff = new ExtendedImage
            {
                Source = "car_ignition_off",
                Aspect = Aspect.AspectFit
            };
            CarIgnitionOff.SetBinding(IsVisibleProperty, "LastPos.Car_Ignition_Off");
            rlCarImages.Children.Add(CarIgnitionOff,
                Constraint.RelativeToParent(p => p.Width * 11.5 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27)
            );
            var CarIgnitionBlock = new ExtendedImage
            {
                Source = "car_ignition_block",
                Aspect = Aspect.AspectFit
            };
            // The path here is Car_Ignition_Blocked, while the image resource is
            // car_ignition_block. The two names differ, and the binding uses the LastPos property
            // name.
            CarIgnitionBlock.SetBinding(IsVisibleProperty, "LastPos.Car_Ignition_Blocked");
            rlCarImages.Children.Add(CarIgnitionBlock,
                Constraint.RelativeToParent(p => p.Width * 11.5 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27)
            );
            // The panic, trunk and hood overlays are added after every small icon, so when visible
            // they draw above the base car and the icons wherever they overlap.
            GetImage(rlCarImages, "car_panic", "Car_Panic_Vis");
            GetImage(rlCarImages, "car_trunc", "Car_Trunc_Vis");
            GetImage(rlCarImages, "car_hood", "Car_Hood_Vis");
            // The temperature icon takes columns 1 to 4, and the label below starts at column 4.
            // Together they form an icon-plus-text pair on the left edge.
            ExtendedImage CarTemperatureVis = new ExtendedImage
            {
                Source = "car_temperature",
                Aspect = Aspect.AspectFit
            };
            CarTemperatureVis.SetBinding(IsVisibleProperty, "LastPos.Car_Temp_Vis");
            rlCarImages.Children.Add(CarTemperatureVis,
                Constraint.RelativeToParent(p => p.Width * 1 / 27),
                Constraint.RelativeToParent(p => p.Height * 12 / 27),
                Constraint.RelativeToParent(p => p.Width * 3 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27)
            );
            // Both the label's visibility and the icon's visibility bind to Car_Temp_Vis, so the
            // reading and its icon appear and disappear together.
            ExtendedLabel CarTemperature = new ExtendedLabel
            {
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Design.UnitBackLight
            };
            CarTemperature.SetBinding(IsVisibleProperty, "LastPos.Car_Temp_Vis");
            CarTemperature.SetBinding(Label.TextProperty, "LastPos.Car_Temp");
            rlCarImages.Children.Add(CarTemperature,
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 12 / 27),
                Constraint.RelativeToParent(p => p.Width * 3 / 27),
                Constraint.RelativeToParent(p => p.Height * 5 / 27)
            );
            // The course arrow has no visibility binding, so it is always present. Its Rotation
            // binds to LastPos.Course and is applied in degrees about the image centre. No Aspect
            // is set here, unlike the other images, so the image keeps the control's default
            // aspect.
            ExtendedImage CarCourse = new ExtendedImage
            {
                Source = "car_course"
            };
            CarCourse.SetBinding(RotationProperty, "LastPos.Course");
            rlCarImages.Children.Add(CarCourse,
                Constraint.RelativeToParent(p => p.Width * 2 / 27),
                Constraint.RelativeToParent(p => p.Height * 3 / 27),
                Constraint.RelativeToParent(p => p.Width * 4 / 27),
                Constraint.RelativeToParent(p => p.Height * 4 / 27)
            );
            // VerticalOptions FillAndExpand lets the list take leftover vertical space in rlAll.
            // Spacing is 0 because row spacing comes from the explicit BoxView spacers that
            // UpdateCaps adds.
            slCapabilities = new StackLayout() { Spacing = 0, Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The picture area spans the full width. Its height is computed from PageMap.ExpKoef,
            // Design.MapHeight, PageMap.ButtonBarHeight and Design.DH, independent of this view's
            // own height, so it can be larger or smaller than the visible area.
            rlAll.Children.Add(
                rlCarImages,
                Constraint.RelativeToParent(p => {return 0;}),
                Constraint.RelativeToParent(p => {return 0;}),
                Constraint.RelativeToParent(p => {return p.Width;}),
                Constraint.RelativeToParent(p => {return PageMap.ExpKoef * Design.MapHeight - PageMap.ButtonBarHeight - Design.DH * 4; })
            );
            // The list's Y is bound to the picture area's current height, so it always starts just
            // below it. No height constraint is given, so the list is measured from its rows.
            rlAll.Children.Add(
                slCapabilities,
                Constraint.RelativeToParent(p => {return 0;}),
                Constraint.RelativeToView(rlCarImages, (p, v) => {return v.Height;}),
                Constraint.RelativeToParent(p => {return p.Width;})
            );
            // Wrapping rlAll in a ScrollView lets the picture plus a long capability list exceed
            // the view's height and still be reachable.
            svCaps = new ScrollView { Content = rlAll };
            // The scroll view fills this layout exactly, so the outer view decides how much of the
            // content is visible at once.
            Children.Add(svCaps,
                Constraint.RelativeToParent(p => { return 0; }),
                Constraint.RelativeToParent(p => { return 0; }),
                Constraint.RelativeToParent(p => { return p.Width; }),
                Constraint.RelativeToParent(p => { return p.Height; })
            );
            // Called last because UpdateCaps reads slCapabilities, rlAll and svCaps, which must
            // all be assigned by this point.
            UpdateCaps();
        }
        /// <summary>
        /// Adds an image that fills the central car area and returns it. It is inset by Design.DP
        /// at top and bottom and spans columns 6 to 21 of 27, which centres it at 13.5. With a 270
        /// by 300 parent and DP = 5, this gives x = 60, y = 5, width = 150 and height = 290. The
        /// binding argument is appended to "LastPos." as the visibility path.
        /// </summary>
        private ExtendedImage GetImage(RelativeLayout rl, string sourse, string binding = "")
        {
            var img = new ExtendedImage
            {
                Source = sourse,
                Aspect = Aspect.AspectFit
            };
            // With an empty binding name no visibility binding is set, so the image stays at the
            // default IsVisible and is always shown.
            if (binding != "")
            {
                img.SetBinding(IsVisibleProperty, $"LastPos.{binding}");
            }
            rl.Children.Add(img,
                Constraint.RelativeToParent(p => p.Width * 6 / 27),
                Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToParent(p => p.Width * 15 / 27),
                Constraint.RelativeToParent(p => p.Height - (Design.DP * 2))
            );
            return img;
        }
        /// <summary>
        /// Rebuilds the capability list from ProgramData.SelectedUnit, and also makes that unit the
        /// BindingContext for the car pictures. Rows are grouped as identity, an optional
        /// description, position, then sensor readings, each group separated by a rule line. Call
        /// it whenever the selected unit or its capabilities change, because rows are not added or
        /// removed on their own.
        /// </summary>
        public void UpdateCaps()
        {
            try
            {
                // Guards against a call before the constructor has assigned the list.
                if (slCapabilities == null)
                    return;
                // Clearing first means repeated calls replace the rows rather than appending
                // duplicates.
                slCapabilities.Children.Clear();
                // With no selected unit the list stays empty after the clear. BindingContext is
                // not touched, so the images keep showing the previously bound unit. The method
                // also returns before the relayout step below.
                if (ProgramData.SelectedUnit == null)
                    return;
                Unit u = ProgramData.SelectedUnit;
                // Setting the context here, before any rows exist, lets every row built below
                // inherit it. Each row's LastPos path then resolves against this unit.
                BindingContext = u;
                // When Capabilities is null no rows are added at all, not even the identity rows.
                // The relayout below still runs.
                if (u != null && u.Capabilities != null)
                {
                    // The brand/model row needs both Brand and Model non-blank, and a
                    // whitespace-only value counts as missing.
                    if (!string.IsNullOrWhiteSpace(u.Brand) && !string.IsNullOrWhiteSpace(u.Model))
                        slCapabilities.Children.Add(GetSLCap("BrandModel", AppResources.TitleBrandModel));
                    if (!string.IsNullOrWhiteSpace(u.PhoneSim))
                        slCapabilities.Children.Add(GetSLCap("PhoneSim", "SIM"));
                    // Balance is only tested for null, so a zero or empty balance still gets a
                    // row.
                    if (u.Balance != null)
                        slCapabilities.Children.Add(GetSLCap("SimBalance", AppResources.TitleSimBalance));
                    // The separator is a 1-unit-high coloured line indented by Design.DP on each
                    // side, followed by a Design.DP spacer. The same pair is reused between later
                    // groups.
                    slCapabilities.Children.Add(new BoxView { BackgroundColor = Design.UnitBackLight, HeightRequest = 1, Margin = new Thickness(Design.DP, 0, Design.DP, 0) });
                    slCapabilities.Children.Add(new BoxView { HeightRequest = Design.DP });
                    // The description block brings its own spacer, rule and spacer. That closes it
                    // off from the position rows that follow.
                    if (!string.IsNullOrWhiteSpace(u.Description))
                    {
                        slCapabilities.Children.Add(GetSLCap("Description", AppResources.TitleDescription));
                        slCapabilities.Children.Add(new BoxView {HeightRequest = Design.DP });
                        slCapabilities.Children.Add(new BoxView { BackgroundColor = Design.UnitBackLight, HeightRequest = 1, Margin = new Thickness(Design.DP, 0, Design.DP, 0) });
                        slCapabilities.Children.Add(new BoxView { HeightRequest = Design.DP});
                    }
                    // The last-update, coordinates and location rows are added whenever
                    // Capabilities is present, without any flag check. The coordinates row is the
                    // one GetSLCap gives copy and share buttons.
                    slCapabilities.Children.Add(GetSLCap("LastPos.LastUpdatedDate", AppResources.Caps1));
                    slCapabilities.Children.Add(GetSLCap("LastPos.LangLongtitude", AppResources.Caps2));
                    slCapabilities.Children.Add(GetSLCap("LastPos.GeoTitle", AppResources.Caps3));
                    // Each capability flag is a nullable bool. A row is added only when the flag
                    // both has a value and is true, so null and false both leave the row out.
                    if (u.Capabilities.Speed.HasValue)
                    {
                        if (u.Capabilities.Speed.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.SpeedTitle", AppResources.Caps4));
                    }
                    if (u.Capabilities.SatellitesVisible.HasValue)
                    {
                        if (u.Capabilities.SatellitesVisible.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.SettelitesTitle", AppResources.Caps24));
                    }
                    if (u.Capabilities.GsmSignal.HasValue)
                    {
                        if (u.Capabilities.GsmSignal.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.GsmSignalTitle", AppResources.Caps23));
                    }
                    slCapabilities.Children.Add(new BoxView { BackgroundColor = Design.UnitBackLight, HeightRequest = 1, Margin = new Thickness(Design.DP, 0, Design.DP, 0) });
                    slCapabilities.Children.Add(new BoxView { HeightRequest = Design.DP });
                    if (u.Capabilities.Power.HasValue)
                    {
                        if (u.Capabilities.Power.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.PowerTitle", AppResources.Caps5));
                    }
                    if (u.Capabilities.Battery.HasValue)
                    {
                        if (u.Capabilities.Battery.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.BatteryTitle", AppResources.Caps6));
                    }
                    if (u.Capabilities.Milage.HasValue)
                    {
                        if (u.Capabilities.Milage.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.MilageTitle", AppResources.Caps20));
                    }
                    // The engine-hours row appears if FuelLeft3 is true, or if
                    // LastPos.EngineHourIO is set, even when that capability is missing.
                    if ((u.Capabilities.FuelLeft3.HasValue && u.Capabilities.FuelLeft3.Value)
                        || u.LastPos?.EngineHourIO == true)
                            slCapabilities.Children.Add(GetSLCap("LastPos.EngineHourTitle", AppResources.Caps22));
                    if (u.Capabilities.FuelLeft.HasValue)
                    {
                        if (u.Capabilities.FuelLeft.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.FuelLeftTitle", AppResources.Caps11));
                    }
                    if (u.Capabilities.FuelLeft2.HasValue)
                    {
                        if (u.Capabilities.FuelLeft2.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.FuelLeftTitle2", AppResources.Caps12));
                    }
                    if (u.Capabilities.FuelLeftCan.HasValue)
                    {
                        if (u.Capabilities.FuelLeftCan.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.FuelLeftCanTitle", AppResources.Caps14));
                    }
                    if (u.Capabilities.FuelSpent.HasValue)
                    {
                        if (u.Capabilities.FuelSpent.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.FuelSpentTitle", AppResources.Caps15));
                    }
                    if (u.Capabilities.Rpm.HasValue)
                    {
                        if (u.Capabilities.Rpm.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.RpmTitle", AppResources.Caps16));
                    }
                    if (u.Capabilities.Temperature.HasValue)
                    {
                        if (u.Capabilities.Temperature.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.TemperatureTitle", AppResources.Caps17));
                    }
                    if (u.Capabilities.Temperature2.HasValue)
                    {
                        if (u.Capabilities.Temperature2.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.TemperatureTitle2", AppResources.Caps18));
                    }
                    if (u.Capabilities.Temperature3.HasValue)
                    {
                        if (u.Capabilities.Temperature3.Value)
                            slCapabilities.Children.Add(GetSLCap("LastPos.TemperatureTitle3", AppResources.Caps19));
                    }
                    // The OBDII row depends on IsGosafeG79 rather than on any Capabilities flag,
                    // though it is still only reached when Capabilities is non-null.
                    if (u.IsGosafeG79)
                    {
                        slCapabilities.Children.Add(GetSLCap("LastPos.TitleObd", "OBDII"));
                    }
                }
                // Queued on the main thread so the layout pass runs on the UI thread after the
                // rows have been replaced. The calls go from the innermost container outward, so
                // the scroll view measures the new content height last.
                Device.BeginInvokeOnMainThread(() =>
                {
                    slCapabilities.ForceLayout();
                    rlAll.ForceLayout();
                    svCaps.ForceLayout();
                });
            }
            catch { }
        }
        /// <summary>
        /// Builds one row: a small title label, a Design.DP spacer, then a horizontal line holding
        /// a 25-wide indent, the value label and a Design.DP trailing spacer. The binding path is
        /// resolved against whatever BindingContext the row inherits from its container. The text
        /// argument is only a display caption, and an empty one still yields the two-space prefix.
        /// </summary>
        public static StackLayout GetSLCap(string binding, string text = "")
        {
            var elTitle = new ExtendedLabel
            {
                TextColor = Design.ButtonTextLight,
                Text = "  " + text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // The value font is two points above the platform's Small size, so values stand out
            // from their titles.
            var elValue = new ExtendedLabel
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) + 2,
            };
            // The bound value is applied as FormattedText rather than Text, so the property at the
            // binding path supplies the label's spans.
            elValue.SetBinding(Label.FormattedTextProperty, binding);
            // Only the power and battery rows get a bound text colour, taken from their matching
            // AlarmTitleColor properties. Every other value keeps the label's default colour.
            if (binding == "LastPos.PowerTitle")
            {
                elValue.SetBinding(Label.TextColorProperty, "LastPos.PowerAlarmTitleColor");
            }
            if (binding == "LastPos.BatteryTitle")
            {
                elValue.SetBinding(Label.TextColorProperty, "LastPos.BatteryAlarmTitleColor");
            }
            var slValues = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            // The fixed 25-unit box indents the value under the title, which itself is only offset
            // by the two leading spaces.
            slValues.Children.Add(new BoxView { WidthRequest = 25, HorizontalOptions = LayoutOptions.Start });
            slValues.Children.Add(elValue);
            slValues.Children.Add(new BoxView { WidthRequest = Design.DP, HorizontalOptions = LayoutOptions.Start });
            StackLayout sl = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical
            };
            sl.Children.Add(elTitle);
            sl.Children.Add(new BoxView
            {
                HeightRequest = Design.DP
            });
            sl.Children.Add(slValues);
            // The coordinates row gets copy and share icons on its right. The match is on the
            // exact binding string, so renaming that path would drop the buttons.
            if (binding == "LastPos.LangLongtitude")
            {
                // The icon is square, with each side Design.DH minus two Design.DP margins.
                var shareImg = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = Design.DH - Design.DP * 2,
                    WidthRequest = Design.DH - Design.DP * 2,
                    Source = "share",
                    HorizontalOptions = LayoutOptions.End
                };
                shareImg.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // The tap handler reads ProgramData.SelectedUnit when tapped, not when the
                        // row was built. It therefore shares the unit that is selected at that
                        // moment, and does nothing if none is selected.
                        if (ProgramData.SelectedUnit == null)
                            return;
                        Unit u = ProgramData.SelectedUnit;
                        // Sharing goes through the ISqLite service registered with
                        // DependencyService, using the unit's TitleShare text.
                        DependencyService.Get<ISqLite>().ShareText(u.TitleShare);
                    })
                });
                var copyImg = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HeightRequest = Design.DH - Design.DP * 2,
                    WidthRequest = Design.DH - Design.DP * 2,
                    Source = "copy",
                    HorizontalOptions = LayoutOptions.End
                };
                copyImg.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        if (ProgramData.SelectedUnit == null)
                            return;
                        Unit u = ProgramData.SelectedUnit;
                        // Copying uses the unit's TitleCopy text through the same ISqLite service.
                        DependencyService.Get<ISqLite>().CopyText(u.TitleCopy);
                    })
                });
                // Making the value label FillAndExpand lets it take the spare width, which pushes
                // the copy and share icons to the right end of the row.
                elValue.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The icons are appended after the value's trailing spacer. The resulting order is
                // indent, value, spacer, copy, spacer, share, spacer.
                slValues.Children.Add(copyImg);
                slValues.Children.Add(new BoxView
                {
                    WidthRequest = Design.DP,
                    HorizontalOptions = LayoutOptions.End
                });
                slValues.Children.Add(shareImg);
                slValues.Children.Add(new BoxView
                {
                    WidthRequest = Design.DP,
                    HorizontalOptions = LayoutOptions.End
                });
            }
            return sl;
        }
    }
}
