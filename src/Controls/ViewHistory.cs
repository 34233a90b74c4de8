/*
 * A history panel for the map page. It lets the user pick a start and end date and time, then asks
 * the map view to load the track for that local range, converted to UTC. A clear button broadcasts
 * a message and empties the summary rows. UpdateInfo fills those rows from a Track. Everything
 * sits in a RelativeLayout inside a scroll view that fills the control, so the summary can grow
 * past the screen height.
 */
using System;
using Xamarin.Forms;
using AlsaRex.Resx;
using AlsaRex.Views;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;

namespace AlsaRex.Controls
{
    public class ViewHistory : RelativeLayout
    {
        /// <summary>
        /// Sole child of this control, stretched to its full size. It hosts all the inner layout so
        /// that long summary lists can scroll.
        /// </summary>
        public ScrollView svContent= new ScrollView();
        /// <summary>
        /// Holds the summary rows. It has no height constraint, so its height follows its rows, and
        /// the bar below it moves down as rows are added.
        /// </summary>
        public StackLayout slInfo = new StackLayout() { Spacing = 0 };

        public ViewHistory()
        {
            // Read once, at construction. The picker limits stay fixed to this moment for the life
            // of the control and allow dates up to the next day.
            DateTime currDate = DateTime.Now;

            var layMain = new RelativeLayout();
            svContent.Content = layMain;

            var pStartDate = new ExtendedDatePicker() { Date = currDate, MinimumDate = new DateTime(2013, 1, 1), MaximumDate = currDate.AddDays(1) };
            var pEndDate = new ExtendedDatePicker() { Date = currDate, MinimumDate = new DateTime(2013, 1, 1), MaximumDate = currDate.AddDays(1) };
            var pStartTime = new ExtendedTimePicker() { Time = new TimeSpan(0, 0, 0) };
            var pEndTime = new ExtendedTimePicker() { Time = new TimeSpan(23, 59, 59) };
            ExtendedButton btnLoadHistory = new ExtendedButton(TextAlignment.Center) { Text = AppResources.TitleLoad };
            ExtendedButton btnClearHistory = new ExtendedButton(TextAlignment.Center) { Text = AppResources.TitleClear };
            // Sends the "ClearHistory" message with this control as sender, then empties the
            // summary rows here.
            btnClearHistory.Clicked += (s, e) =>
            {
                MessagingCenter.Send<ViewHistory>(this, "ClearHistory");
                ClearInfo();
            };
            btnLoadHistory.Clicked += async (s, e) =>
            {
                // The checks run in order: demo users are refused before the span is checked. The
                // span counts only the date parts, because pickers give midnight dates. For
                // example, Jan 1 to Jan 8 is 7 days and is allowed, but Jan 9 is 8 and is refused.
                // With the times added, a load can still cover nearly eight days.
                if (ProgramData.CurrUser.IsDemo)
                    await ProgramData.PMap.DisplayAlert(AppResources.TitleHistory, AppResources.TitleDemoFail, "OK");
                else if ((pEndDate.Date - pStartDate.Date).TotalDays > 7)
                    await ProgramData.PMap.DisplayAlert(AppResources.TitleHistory, AppResources.TitleHistoryMaxDay, "OK");
                else
                {
                    // Old rows are removed before loading, so UpdateInfo can later add a fresh set
                    // without stacking onto the old one.
                    ClearInfo();
                    if (ProgramData.PMap != null)
                    {
                        // Joins each picked date with its picked time. The result has unspecified
                        // kind, so ToUniversalTime treats it as local time.
                        var sDate = new DateTime(pStartDate.Date.Year, pStartDate.Date.Month, pStartDate.Date.Day,
                            pStartTime.Time.Hours, pStartTime.Time.Minutes, pStartTime.Time.Seconds);
                        var eDate = new DateTime(pEndDate.Date.Year, pEndDate.Date.Month, pEndDate.Date.Day,
                            pEndTime.Time.Hours, pEndTime.Time.Minutes, pEndTime.Time.Seconds);
                        ProgramData.PMap.vMap.LoadHistory(sDate.ToUniversalTime(), eDate.ToUniversalTime());
                    }
                }
            };

            // The two columns are symmetric. With width 400 and DH 40, the start picker spans 20
            // to 180 and the end picker spans 220 to 380. That leaves a gap of DH between them and
            // DH/2 at each edge.
            layMain.Children.Add(
                pStartDate,
                Constraint.RelativeToParent((p) => { return Design.DH / 2; }),
                Constraint.RelativeToParent((p) => { return Design.DP * 2; }),
                Constraint.RelativeToParent((p) => { return p.Width / 2 - Design.DH; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));
            layMain.Children.Add(
                pEndDate,
                Constraint.RelativeToParent((p) => { return p.Width / 2 + Design.DH/2; }),
                Constraint.RelativeToParent((p) => { return Design.DP * 2; }),
                Constraint.RelativeToParent((p) => { return p.Width / 2 - Design.DH; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));
            // Both time pickers go under the start date picker, so the two rows stay aligned.
            layMain.Children.Add(
                pStartTime,
                Constraint.RelativeToParent((p) => { return Design.DH/2; }),
                Constraint.RelativeToView(pStartDate, (p, v) => { return v.Y + v.Height + Design.DP; }),
                Constraint.RelativeToParent((p) => { return p.Width / 2 - Design.DH; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));
            layMain.Children.Add(
                pEndTime,
                Constraint.RelativeToParent((p) => { return p.Width / 2 + Design.DH/2; }),
                Constraint.RelativeToView(pStartDate, (p, v) => { return v.Y + v.Height + Design.DP; }),
                Constraint.RelativeToParent((p) => { return p.Width / 2 - Design.DH; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));
            // On tablets the button takes the middle fifth of the width. On phones it is inset by
            // DH*1.5 on each side, so it is centred in both cases.
            layMain.Children.Add(
                btnLoadHistory,
                Constraint.RelativeToParent((p) => { return Design.IsTablet ? p.Width * 2 / 5 : Design.DH*1.5; }),
                Constraint.RelativeToView(pEndTime, (p, v) => { return v.Y + v.Height + Design.DH/4; }),
                Constraint.RelativeToParent((p) => { return Design.IsTablet ? p.Width * 1 / 5 : p.Width - 2*Design.DH*1.5; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));
            // Copies the load button's X and width so the two buttons stack in one column.
            layMain.Children.Add(
                btnClearHistory,
                Constraint.RelativeToView(btnLoadHistory, (p, v) => { return v.X; }),
                Constraint.RelativeToView(btnLoadHistory, (p, v) => { return v.Y + v.Height+Design.DH/4; }),
                Constraint.RelativeToView(btnLoadHistory, (p, v) => { return v.Width; }),
                Constraint.RelativeToParent((p) => { return Design.DH; }));


           layMain.Children.Add(
                slInfo,
                Constraint.RelativeToParent((p) => { return Design.DP; }),
                Constraint.RelativeToView(btnClearHistory, (p, v) => { return v.Y + v.Height + 2*Design.DP; }),
                Constraint.RelativeToParent((p) => { return p.Width - 2 * Design.DP; }),
                null);

            // A thin bar, DP*2 tall, placed under the summary rows. It follows their height, so it
            // marks the end of the content.
            layMain.Children.Add(
                new BoxView(),
                Constraint.RelativeToParent((p) => { return Design.IsTablet ? p.Width - Design.DH*5 : Design.DH; }),
                Constraint.RelativeToView(slInfo, (p, v) => { return v.Y+v.Height+Design.DP; }),
                Constraint.RelativeToParent((p) => { return Design.IsTablet ? Design.DH*5 : p.Width - 2*Design.DH; }),
                Constraint.RelativeToParent((p) => { return Design.DP*2; }));

            Children.Add(
                svContent,
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return p.Width; }),
                Constraint.RelativeToParent((p) => { return p.Height; }));
        }
        /// <summary>
        /// Sets the binding context before adding rows, so each row is created under this Track.
        /// Each call adds ten more rows and never removes any, so it relies on ClearInfo having run
        /// first, as the load handler does.
        /// </summary>
        public void UpdateInfo(Track tr)
        {
            slInfo.BindingContext = tr;
            slInfo.Children.Add(ViewCapabilities.GetSLCap("TrackStart", AppResources.HCap1));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("TrackEnd", AppResources.HCap2));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("Traveled", AppResources.HCap3));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("ParkingCount", AppResources.HCap4));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("IdlingCount", AppResources.HCap5));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("Distance", AppResources.HCap9));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("FuelSpended", AppResources.HCap91));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("FuelCount", AppResources.HCap6));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("SpeedingCount", AppResources.HCap7));
            slInfo.Children.Add(ViewCapabilities.GetSLCap("SpeedMMA", AppResources.HCap8));
        }
        public void ClearInfo()
        {
            slInfo.Children.Clear();
            // Forces the scroll view to lay out again, so the content height shrinks once the rows
            // are gone.
            svContent.ForceLayout();

        }

    }
}
