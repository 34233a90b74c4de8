/*
 * Holds one tracked unit for data-bound screens, raising PropertyChanged so bindings re-read its
 * computed values. Most display strings come from LastPos, which picks the newer of the Positions
 * list and LastPosition. The icon getters serve a cached file when the local record and file
 * exist; otherwise they start a download and raise PropertyChanged for themselves when it
 * succeeds, so the binding reads them again. The sensor members turn raw readings into output
 * values through piecewise-linear taring tables chosen by index 0 to 3, and GetFuelMax gives a
 * tank maximum from the matching setting or table.
 */
using AlsaRex.Exts;
using AlsaRex.Helpers;
using AlsaRex.Model;
using AlsaRex.Resx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
    public class Unit : INotifyPropertyChanged
    {
        #region Config Units
        public bool IsGoSafe
        {
            // True for every Type except exactly "Gosafe6s", including a null Type.
            get { return Type != "Gosafe6s"; }
        }

        public bool IsGosafeG79
        {
            get {
                // True when any UnitsInfo entry with the same Type has a Model equal to "G79",
                // ignoring case; no matching entry gives false.
                foreach (var info in ProgramData.UnitsInfo.Where(i => i.Type == Type))
                    if (new string[] { "G79" }.Where(i => i.ToLower() == info.Model.ToLower()).FirstOrDefault() != null)
                        return true;

                return false;
            }
        }
        #endregion

        public int Id { get; set; }
        public int Version { get; set; }
        public string Code { get; set; }
        public string Imei { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Subdivision { get; set; }
        public string SubdivisionId { get; set; }
        public string Vin { get; set; }
        public string Color { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string UnitModel { get; set; }
        public string LicensePlate { get; set; }
        public NaviImage Icon { get; set; }

        public string PhoneSim { get; set; }
        public string PhoneVoice { get; set; }

        public string VehicleType { get; set; }

        public string DriverName { get; set; }
        public string DriverNick { get; set; }

        public double? SpeedLimit { get; set; }

        public double? FuelPer100 { get; set; }

        public Position LastPosition { get; set; }

        public Balance Balance { get; set; }
        public BalanceSettings BalanceSettings { get; set; }

        /// <summary>
        /// Multi-line share text; when LastPos is null, the time, address and coordinate lines end
        /// with an empty value after the colon, and the offset comes from the current local UTC
        /// offset.
        /// </summary>
        public string TitleShare => AppResources.TitleShareDevice +
                                    (string.IsNullOrWhiteSpace(Imei) ? $": {UnitTitle}" : $": {UnitTitle} ({Imei})") +
                                    Environment.NewLine +
                                    AppResources.TitleShareTime +
                                    $": {LastPos?.SentOn.ToLocalTime().ToString("HH:mm:ss dd:MM:yyyy")} (GMT {TimeSpanExt.GetTimeHHmmForOffset(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now))})" +
                                    Environment.NewLine +
                                    AppResources.TitleShareAdress +
                                    $": {LastPos?.GeoTitle}" +
                                    Environment.NewLine +
                                    AppResources.TitleShareCoords +
                                    $": {LastPos?.LangLongtitude}";

        public string TitleCopy => $"{LastPos?.LangLongtitude}";

        public string SimBalance
        {
            get
            {
                // N0 rounds to a whole number with the current culture's group separators; with no
                // Balance the text is empty rather than null.
                if (Balance != null)
                    return $"{Balance.Value.ToString("N0")} {AppResources.TitleRub} ({Balance.LastUpdatedTitleShort})";
                else
                    return string.Empty;
            }
        }


        public string BalanceShort
        {
            get
            {
                if (Balance != null)
                    return $"{Balance.Value.ToString("N0")} {AppResources.TitleRub}";
                else
                    return string.Empty;
            }
        }

        public string BrandModel => $"{Brand}, {Model}";

        public int? LineColor { get; set; }

        public Color ColorTitle
        {
            get
            {
                // A null LineColor gives a fully transparent color instead of a palette entry.
                return LineColor.HasValue ? Design.GetColor(LineColor.Value) : new Color(0, 0, 0, 0);
            }
        }

        public Capabilities Capabilities { get; set; }

        public List<Position> Positions { get; set; }

        public Position LastPos
        {
            get
            {
                // With no list entries, LastPosition (possibly null) is the only candidate.
                if (Positions == null || Positions.Count == 0) return LastPosition;

                // Takes the first entry whose SentOn equals the list maximum, so on a tie the
                // earlier list item wins.
                var lastPos = Positions.First(p => p.SentOn == Positions.Max(pos => pos.SentOn));

                // LastPosition is kept when it is as new or newer; e.g. list newest 10:05 and
                // LastPosition 10:00 returns the list entry.
                return (LastPosition == null || lastPos.SentOn > LastPosition.SentOn) ? lastPos : LastPosition;
            }
        }

        public DateTime? LastSend
        {
            get
            {
                if (LastPos == null) return null;

                return LastPos.SentOn;
            }
        }

        /// <summary>
        /// Only the unit whose Id matches the selected unit in settings shows shadows.
        /// </summary>
        public bool IsShadowsVisible => Id == ProgramData.Settings.SelectedUnitId;
        public NGraphics.Color StatusColor => Design.ToNColor(UnitExt.GetStatusColor(this));

        public string UnitTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(LicensePlate))
                    return $"{Name} ({LicensePlate})";

                return Name;
            }
        }

        public string IconTitle
        {
            get
            {
                try
                {
                    // Looks up the local record for this icon's Id and Version; the record is
                    // disposable, so the using releases it on every path.
                    using (var iconInfo = ProgramData.GetItem(2, Icon.Id.ToString(), Icon.Version.ToString()))
                    {
                        // A record counts only if its file still exists on disk; a non-empty path
                        // alone is not enough.
                        if (!string.IsNullOrEmpty(iconInfo?.Path) && DependencyService.Get<ISqLite>().CheckFileExist(iconInfo.Path))
                            return iconInfo.Path;

                        // A record whose file is gone is removed so a later read does not trust it
                        // again.
                        if (iconInfo != null)
                            ProgramData.DeleteItem(iconInfo.Id);
                    }
                    // Execute runs the async download immediately with this unit as parameter; the
                    // getter returns null meanwhile, and on success the PropertyChanged makes the
                    // binding call this getter again, now finding the cached file. Download errors
                    // are swallowed.
                    new Command(async (o) => { try { if (await HttpRest.GetImage(Icon.PublicId, Icon.Id.ToString(), Icon.Version.ToString())) (o as Unit)?.OnPropertyChanged("IconTitle"); } catch { } }).Execute(this);
                }
                catch
                {
                }
                // Reached while downloading, or when anything above throws, e.g. a null Icon.
                return null;
            }
        }

        public object IconStream
        {
            get
            {
                try
                {
                    using (var iconInfo = ProgramData.GetItem(2, Icon.Id.ToString(), Icon.Version.ToString()))
                    {
                        // Uses the "_pin.png" variant of the cached path, e.g. "a.png" becomes
                        // "a_pin.png"; if the record exists but that file does not, the record is
                        // deleted.
                        if (!string.IsNullOrEmpty(iconInfo?.Path) && DependencyService.Get<ISqLite>().CheckFileExist(iconInfo.Path.Replace(".png", "_pin.png")))
                        {
                            var stream = DependencyService.Get<ISqLite>().GetFileStream(iconInfo.Path.Replace(".png", "_pin.png"));

                            // A null stream falls through to a fresh download rather than
                            // returning.
                            if (stream != null)
                                return stream;
                        }
                        else if (iconInfo != null)
                            ProgramData.DeleteItem(iconInfo.Id);
                    }

                    // Same refresh pattern as IconTitle, but notifies IconStream once the download
                    // reports success.
                    new Command(async (o) => { if (await HttpRest.GetImage(Icon.PublicId, Icon.Id.ToString(), Icon.Version.ToString())) (o as Unit)?.OnPropertyChanged("IconStream"); }).Execute(this);
                }
                catch
                {

                }

                return null;
            }
        }

        public string LastPositionDate
        {
            get
            {
                if (LastPos == null) return AppResources.TitleNoLastPos;

                return LastPos.LastUpdatedTitle;
            }
        }

        public string LastPositionDateShort
        {
            get
            {
                if (LastPos == null) return AppResources.TitleNoLastPos;

                return LastPos.LastUpdatedTitleShort;
            }
        }

        public string LastPositionDateMap
        {
            get
            {
                if (LastPos == null) return AppResources.TitleNoLastPos;

                // Compared with UtcNow, so SentOn is treated as UTC, matching the ToLocalTime call
                // in TitleShare.
                var delta = DateTime.UtcNow - LastPos.SentOn;
                return delta.GetTimeString(true);
            }
        }

        public string PinAdress
        {
            get
            {
                // Builds a comma-separated pin label: age, then speed, power when present, battery
                // percent and balance, each added only when its source exists.
                var title = LastPositionDateMap;

                if (LastPos != null)
                    title += $", {LastPos.Speed.ToString("N0")}{AppResources.TitleSpeed}";

                if (LastPos != null && LastPos.Power.HasValue)
                    title += ", " + LastPos.PowerTitle;

                if (LastPos != null)
                    title += ", " + $"{LastPos.BatteryPercent.ToString("N0")}%";

                if (Balance != null)
                    title += ", " + $"{Balance.Value.ToString("N0")}{AppResources.TitleRub}";

                return title;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name with the calling property when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Lets code outside the class raise notifications, since OnPropertyChanged is private.
        /// </summary>
        public void SendPropChanged(string name)
        {
            OnPropertyChanged(name);
        }

        #region Sensors

        public List<Calibration> Calibration { get; set; }
        public List<Model.Taring> Taring { get; set; }
        public List<Model.Taring> Taring2 { get; set; }
        public List<Model.Taring> Taring3 { get; set; }
        public List<Model.Taring> TaringCan { get; set; }

        /// <summary>
        /// Index 0 to 2 selects Taring, Taring2 or Taring3 and 3 selects TaringCan; any other index
        /// leaves no table, and the value returns unchanged.
        /// </summary>
        public double GetTared(int index, double value)
        {
            List<Model.Taring> tar = null;

            switch(index)
            {
                case 0:
                    tar = Taring;
                    break;
                case 1:
                    tar = Taring2;
                    break;
                case 2:
                    tar = Taring3;
                    break;
                case 3:
                    tar = TaringCan;
                    break;
            }

            // Without a usable table the raw value, even NaN, is returned; with a table, NaN
            // becomes 0.
            if (tar == null || tar.Count == 0)
                return value;

            var res = double.IsNaN(value) ? 0 : value;

            if (tar != null && !double.IsNaN(value) && tar.Count > 0)
            {
                {
                    // Sorts a new list by Input, so the stored table keeps its order.
                    tar = tar.OrderBy(t => t.Input).ToList();
                    Model.Taring start = null;
                    Model.Taring stop = null;

                    // A single point, or a value below the first or above the last Input, uses one
                    // end point on its own.
                    if (tar.Count == 1)
                        start = stop = tar[0];
                    else if (value < tar[0].Input)
                        start = stop = tar[0];
                    else if (value > tar[tar.Count - 1].Input)
                        start = stop = tar[tar.Count - 1];
                    else
                    {
                        // Finds the segment holding the value; an exact match on either end
                        // collapses to that one point, which then returns its Output unchanged.
                        for (int i = 1; i < tar.Count; i++)
                        {
                            start = tar[i - 1];
                            stop = tar[i];

                            if (value == start.Input)
                            {
                                stop = start;
                                break;
                            }

                            if (value == stop.Input)
                            {
                                start = stop;
                                break;
                            }

                            if (value > start.Input && value < stop.Input)
                                break;
                        }
                    }

                    // Ratio is Input per Output; for a lone point the line runs through the
                    // origin. E.g. point (100, 50) gives ratio 2, so value 120 maps to 50 + 20 / 2
                    // = 60.
                    var ratio = (start == stop) ? (start.Input / start.Output) : ((stop.Input - start.Input) / (stop.Output - start.Output));

                    // Linear interpolation from the segment start: points (0, 0) and (100, 50)
                    // give ratio 2, so value 40 maps to 0 + 40 / 2 = 20.
                    res = start.Output + ((value - start.Input) / ratio);

                    // Rounds to three decimal places, e.g. 20.12345 becomes 20.123.
                    res = Math.Round(res * 1000) / 1000d;
                }
            }

            return res;
        }

        /// <summary>
        /// Copies only Balance and PhoneSim from the other unit, then notifies PhoneSim and the two
        /// balance strings built from Balance.
        /// </summary>
        public void UpdateUnitInfo(Unit unit)
        {
            Balance = unit.Balance;
            PhoneSim = unit.PhoneSim;

            SendPropChanged(nameof(PhoneSim));
            SendPropChanged(nameof(SimBalance));
            SendPropChanged(nameof(BalanceShort));
        }

        public float? FuelMax { get; set; }

        public float? FuelMax2 { get; set; }

        public float? FuelMax3 { get; set; }

        public float? FuelMaxCan { get; set; }

        public float? GetFuelMax(int index)
        {
            // Starts at 0 but is overwritten for every index from 0 to 3; other indexes leave no
            // table and return null below.
            float? max = 0;
            List<Model.Taring> tar = null;

            switch (index)
            {
                case 0:
                    max = FuelMax;
                    tar = Taring;
                    break;
                case 1:
                    max = FuelMax2;
                    tar = Taring2;
                    break;
                case 2:
                    max = FuelMax3;
                    tar = Taring3;
                    break;
                case 3:
                    max = FuelMaxCan;
                    tar = TaringCan;
                    break;
            }

            // A missing table gives null even when a stored maximum is set.
            if (tar == null) return null;

            // A stored maximum is used only above 51; e.g. FuelMax 40 with table outputs up to 60
            // returns 60.
            if (max.HasValue && max.Value > 51)
                return max.Value;
            else if (tar != null && tar.Count > 0)
            {
                // Falls back to the largest Output in the table; an empty table returns null.
                return (float)tar.Max(item => item.Output);
            }
            else
                return null;
        }
        #endregion
    }
}
