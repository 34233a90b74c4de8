/*
 * Turns one position report into the texts, colours and on/off flags that views bind to. Every
 * member is computed again on each read and nothing is cached. The members that need the owning
 * unit therefore repeat a search of ProgramData.Units for the unit whose LastPos is this very
 * object, so a copy with equal data finds no unit. Missing readings give empty text and false
 * flags rather than zeros. BatteryPercent feeds both BatteryTitle and the battery band flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
    /// <summary>
    /// Only Signal is read. With Gsm or Signal null, every Car_Gsm flag is false and GsmSignalTitle
    /// is empty.
    /// </summary>
    public class GsmInfo
    {
        public int? Signal { get; set; }
    }

    /// <summary>
    /// A raw position as the server sends it, plus the display members bound by name (see
    /// ViewCapabilities). Speed in km/h, Milage in metres, Power and Battery in volts,
    /// temperatures in °C with -100 meaning no sensor.
    /// </summary>
    public class Position
    {
        public static Xamarin.Forms.GoogleMaps.Geocoder Geocoder { get; set; }

        /// <summary>
        /// SentOn alone drives the shown times, through ToLocalTime, which treats a value of
        /// unspecified kind as UTC.
        /// </summary>
        public DateTime SentOn { get; set; }
        public DateTime ReceivedOn { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public float Speed { get; set; }
        public float Course { get; set; }
        public int? SatellitesVisible { get; set; }
        public GsmInfo Gsm { get; set; }
        public double? Power { get; set; }
        public double? Battery { get; set; }
        public bool? Ignition { get; set; }
        public bool? OpenDoor { get; set; }
        public bool? OpenHood { get; set; }
        public bool? OpenTrunk { get; set; }
        public bool? Panic { get; set; }
        public double? Rpm { get; set; }
        public double? Temperature { get; set; }
        public double? Temperature2 { get; set; }
        public double? Temperature3 { get; set; }
        public double? FuelLeft { get; set; }
        public double? FuelLeft2 { get; set; }
        public double? FuelLeftCan { get; set; }
        public double? FuelSpent { get; set; }
        public double? Milage { get; set; }
        public double? Uptime { get; set; }
        public bool? IsLbs { get; set; }
        public double? Accuracy { get; set; }
        public bool EngineHourIO { get; set; }

        /// <summary>
        /// Address lines from the geocoder, filled by the client.
        /// </summary>
        public List<string> Geocode { get; set; }

        /// <summary>
        /// The unit whose latest position this is; its Type picks the battery table and its
        /// tables tare the fuel readings.
        /// </summary>
        private Unit OwnUnit => ProgramData.Units?.FirstOrDefault(u => u.LastPos == this);

        /// <summary>
        /// Colons also separate the date part, day first, so the text reads the time and then
        /// day:month:year.
        /// </summary>
        public string LastUpdatedTitle => SentOn.ToLocalTime().ToString("HH:mm:ss dd:MM:yyyy");
        public string LastUpdatedTitleShort => SentOn.ToLocalTime().ToString("HH:mm dd:MM:yy");
        public string LastUpdatedDate => LastUpdatedTitle;

        /// <summary>
        /// Invariant formatting keeps a decimal point whatever the phone's culture: 55.75 and 37.6
        /// print as "55.750000, 37.600000".
        /// </summary>
        public string LangLongtitude => FormattableString.Invariant($"{Latitude:F6}, {Longitude:F6}");
        public string GeoTitle => Geocode == null ? string.Empty : string.Join(", ", Geocode);
        /// <summary>
        /// Both give an empty string rather than null when no geocode has been filled in, and the
        /// short form keeps only the first address line.
        /// </summary>
        public string GeoTitleShort => Geocode?.FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// The bands are below 30, 30 to under 60, 60 to 90 inclusive, and above 90, so 90 picks
        /// C6090 and 90.5 picks C90.
        /// </summary>
        public Color ColorFromSpeed => Speed < 30 ? Design.C30 : Speed < 60 ? Design.C3060 : Speed <= 90 ? Design.C6090 : Design.C90;

        /// <summary>
        /// Percent of the highest table entry at or below the voltage; below the table, its first
        /// entry. 0 without a battery reading.
        /// </summary>
        public int BatteryPercent
        {
            get
            {
                if (!Battery.HasValue) return 0;
                // When no unit owns this position, GetValues is asked for the table of the
                // empty-string type.
                var table = BatteryPercentExt.GetValues(OwnUnit?.Type ?? string.Empty);
                // LastOrDefault keeps the last entry at or below the reading, which is the highest
                // such entry when the table rises in voltage. With entries 3.6 V 10%, 3.8 V 50%
                // and 4.0 V 90%, a reading of 3.9 gives 50, and 3.5 matches none, so table[0]
                // gives 10.
                return (table.LastOrDefault(v => v.Voltage <= Battery.Value) ?? table[0]).Percent;
            }
        }

        public string SpeedTitle => $"{Speed.ToString("N0")} {AppResources.TitleSpeed}";
        public string SettelitesTitle => $"{SatellitesVisible}";
        public string GsmSignalTitle => $"{Gsm?.Signal}";
        public string PowerTitle => Power.HasValue ? $"{Power.Value.ToString("N1")} V" : string.Empty;
        public string BatteryTitle => Battery.HasValue ? $"{Battery.Value.ToString("N2")} V ({BatteryPercent}%)" : string.Empty;
        /// <summary>
        /// Converts metres to kilometres, rounded by N0, so 123456 m shows as 123 followed by
        /// TitleKm.
        /// </summary>
        public string MilageTitle => Milage.HasValue ? $"{(Milage.Value / 1000).ToString("N0")} {AppResources.TitleKm}" : string.Empty;
        /// <summary>
        /// Uptime is in seconds, and GetTimeString formats the resulting span.
        /// </summary>
        public string EngineHourTitle => Uptime.HasValue ? TimeSpan.FromSeconds(Uptime.Value).GetTimeString(false) : string.Empty;
        public string FuelLeftTitle => FuelTitle(0, FuelLeft);
        public string FuelLeftTitle2 => FuelTitle(1, FuelLeft2);
        public string FuelLeftCanTitle => FuelTitle(3, FuelLeftCan);
        public string FuelSpentTitle => FuelSpent.HasValue ? $"{FuelSpent.Value.ToString("N1")} {AppResources.TitleLitre}" : string.Empty;
        public string RpmTitle => Rpm.HasValue ? $"{Rpm.Value.ToString("N0")} rpm" : string.Empty;
        public string TemperatureTitle => TemperatureText(Temperature);
        public string TemperatureTitle2 => TemperatureText(Temperature2);
        public string TemperatureTitle3 => TemperatureText(Temperature3);
        /// <summary>
        /// Only non-empty parts are joined, so one reading leaves no stray comma and no readings
        /// give an empty title.
        /// </summary>
        public string TitleObd => string.Join(", ", new[] { RpmTitle, FuelSpentTitle }.Where(t => t != string.Empty));

        private string FuelTitle(int index, double? value)
        {
            if (!value.HasValue) return string.Empty;
            // The unit's GetTared corrects the raw value for the given index. When no unit owns
            // this position, the raw value is shown, to one decimal.
            return $"{(OwnUnit?.GetTared(index, value.Value) ?? value.Value).ToString("N1")} {AppResources.TitleLitre}";
        }

        private static string TemperatureText(double? t)
        {
            // -100 marks a missing sensor and shows nothing, just like null; other values are
            // rounded, so 21.6 shows as "22 °C".
            return t.HasValue && t != -100 ? $"{t.Value.ToString("N0")} °C" : string.Empty;
        }

        // Level bands, one flag per group: satellites 0 / 1-3 / 4-5 / 6-7 / 8-9 / 10+;
        // GSM signal (0-5 bars) 0 / 1 / 2 / 3 / 4 / 5+; battery % <5 / <20 / <40 / <60 / <80 / 80+;
        // power volts <10 / <12 / <13 / <15 / 15+. No flag of a group is set without its value.
        public bool Car_Gps_Low_Panic => SatellitesVisible == 0;
        public bool Car_Gps_Low => SatellitesVisible >= 1 && SatellitesVisible <= 3;
        public bool Car_Gps_Middle_Low => SatellitesVisible >= 4 && SatellitesVisible <= 5;
        public bool Car_Gps_Middle => SatellitesVisible >= 6 && SatellitesVisible <= 7;
        public bool Car_Gps_High_Low => SatellitesVisible >= 8 && SatellitesVisible <= 9;
        public bool Car_Gps_High => SatellitesVisible >= 10;

        /// <summary>
        /// A negative signal also counts as empty, and a null Gsm makes the lifted comparison
        /// false.
        /// </summary>
        public bool Car_Gsm_Empty => Gsm?.Signal <= 0;
        public bool Car_Gsm_Low => Gsm?.Signal == 1;
        public bool Car_Gsm_Middle_Low => Gsm?.Signal == 2;
        public bool Car_Gsm_Middle => Gsm?.Signal == 3;
        public bool Car_Gsm_High_Low => Gsm?.Signal == 4;
        public bool Car_Gsm_High => Gsm?.Signal >= 5;

        /// <summary>
        /// The HasValue test is needed because BatteryPercent is 0 without a reading, which would
        /// otherwise set Low_Panic.
        /// </summary>
        public bool Car_Battery_Low_Panic => Battery.HasValue && BatteryPercent < 5;
        public bool Car_Battery_Low => Battery.HasValue && BatteryPercent >= 5 && BatteryPercent < 20;
        public bool Car_Battery_Middle_Low => Battery.HasValue && BatteryPercent >= 20 && BatteryPercent < 40;
        public bool Car_Battery_Middle => Battery.HasValue && BatteryPercent >= 40 && BatteryPercent < 60;
        public bool Car_Battery_High_Low => Battery.HasValue && BatteryPercent >= 60 && BatteryPercent < 80;
        public bool Car_Battery_High => Battery.HasValue && BatteryPercent >= 80;

        /// <summary>
        /// A null Power compares false, so without a reading no power flag is set and no alarm
        /// colour is used.
        /// </summary>
        public bool Car_Power_Low_Panic => Power < 10;
        public bool Car_Power_Low => Power >= 10 && Power < 12;
        public bool Car_Power_Middle => Power >= 12 && Power < 13;
        public bool Car_Power_High => Power >= 13 && Power < 15;
        public bool Car_Power_High_Over => Power >= 15;

        /// <summary>
        /// Uses the alarm colour below 12 V or from 15 V up; 12 to under 15 V keeps the normal text
        /// colour.
        /// </summary>
        public Color PowerAlarmTitleColor => Car_Power_Low_Panic || Car_Power_Low || Car_Power_High_Over ? Design.TextAlarm : Design.ButtonText;
        /// <summary>
        /// Uses the alarm colour for a battery below 20 percent.
        /// </summary>
        public Color BatteryAlarmTitleColor => Car_Battery_Low_Panic || Car_Battery_Low ? Design.TextAlarm : Design.ButtonText;

        public bool Car_Ignition_On => Ignition == true;
        public bool Car_Ignition_Off => Ignition == false;
        public bool Car_Ignition_Blocked => false;

        public bool Car_Base_Vis => true;
        public bool Car_Base_Doors => OpenDoor == true;
        public bool Car_Panic_Vis => Panic == true;
        public bool Car_Trunc_Vis => OpenTrunk == true;
        public bool Car_Hood_Vis => OpenHood == true;

        public bool Car_Temp_Vis => Temperature.HasValue && Temperature != -100;
        /// <summary>
        /// Only the first sensor feeds this short form, with a bare degree sign and the same -100
        /// rule as TemperatureText.
        /// </summary>
        public string Car_Temp => Car_Temp_Vis ? $"{Temperature.Value.ToString("N0")}°" : string.Empty;
    }
}
