/*
 * Classifies a unit by its last position and maps that class to a color; Black has no case and
 * falls to the default.
 */
using System;
using AlsaRex.DataClasses;
using Xamarin.Forms;

namespace AlsaRex.Exts
{
    public static class UnitExt
    {
        public static Color GetStatusColor(this Unit unit)
        {
            switch (unit.GetStatus())
            {
                case UnitStatus.Green: return Color.FromRgb(0, 255, 0);
                case UnitStatus.Orange : return Color.FromRgb(255, 204, 51);
                case UnitStatus.Red: return Color.FromRgb(255, 51, 51);
                case UnitStatus.Blue: return Color.FromRgb(0, 0, 255);
                default: return Color.FromRgb(0, 0, 0);
            }
        }

        public static UnitStatus GetStatus(this Unit unit)
        {
            var lastPos = unit.LastPos;
            if(lastPos == null) return UnitStatus.Black;
            // The copy keeps SentOn to the second without its Kind and compares it with UtcNow, so
            // SentOn is read as UTC. Sent 12:00:30 and checked at 12:05 UTC is fresh: Green at
            // speed 5 or more, Orange when an ignition sensor reports off, else Blue. Ten minutes
            // or older gives Red.
            var upTime = new DateTime(lastPos.SentOn.Year, lastPos.SentOn.Month, lastPos.SentOn.Day, lastPos.SentOn.Hour, lastPos.SentOn.Minute, lastPos.SentOn.Second);
            upTime = upTime.AddMinutes(10);
            if (upTime > DateTime.UtcNow)
                if (lastPos.Speed >= 5) return UnitStatus.Green;
                else
                {
                    if(unit.Capabilities != null)
                        if(unit.Capabilities.Ignition.HasValue)
                            if(unit.Capabilities.Ignition.Value)
                                if(unit.LastPos.Ignition.HasValue)
                                    if(!unit.LastPos.Ignition.Value) return UnitStatus.Orange;
                    return UnitStatus.Blue;
                }
            return UnitStatus.Red;
        }

    }
}
