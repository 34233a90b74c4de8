/*
 * Four static tables of VoltagePercent pairs, each ordered by ascending Voltage, and a selector
 * that picks one of them by a type string. GetValues compares the string against three fixed names
 * and falls back to GS911 for anything else, so every call gets one of these four lists. The
 * selector returns the field itself, not a copy, and the fields are public, static and writable,
 * so any caller that edits a returned list, or reassigns a field, changes what every later caller
 * receives.
 */
using System;
using System.Collections.Generic;

namespace AlsaRex.DataClasses
{
    /// <summary>
    /// Holds no instance state; the four tables are built once by static field initializers, before
    /// the class is first used, and live for the life of the process.
    /// </summary>
    public static class BatteryPercentExt
    {
        /// <summary>
        /// Returned for "Gosafe6". Voltage rises through the whole list, but Percent forms two
        /// separate runs: the first climbs from 0 at 3.49 to 100 at 4.20 and is still 100 at 4.30;
        /// at 4.50 it reads 0, then a second run climbs from 5 at 5.4 to 100 at 6.0. In the first
        /// run Percent goes up by one for each 0.01 below 3.70 and above 4.00, and for each 0.005
        /// between them: for example 3.80 gives 40, 3.805 gives 41 and 4.05 gives 85. Both 3.50 and
        /// 3.51 map to 1.
        /// </summary>
        public static List<VoltagePercent> GS6 = new List<VoltagePercent>()
    {
        new VoltagePercent() { Voltage = 3.49, Percent = 0 },
        new VoltagePercent() { Voltage = 3.50, Percent = 1 },
        new VoltagePercent() { Voltage = 3.51, Percent = 1 },
        new VoltagePercent() { Voltage = 3.52, Percent = 2 },
        new VoltagePercent() { Voltage = 3.53, Percent = 3 },
        new VoltagePercent() { Voltage = 3.54, Percent = 4 },
        new VoltagePercent() { Voltage = 3.55, Percent = 5 },
        new VoltagePercent() { Voltage = 3.56, Percent = 6 },
        new VoltagePercent() { Voltage = 3.57, Percent = 7 },
        new VoltagePercent() { Voltage = 3.58, Percent = 8 },
        new VoltagePercent() { Voltage = 3.59, Percent = 9 },
        new VoltagePercent() { Voltage = 3.60, Percent = 10 },
        new VoltagePercent() { Voltage = 3.61, Percent = 11 },
        new VoltagePercent() { Voltage = 3.62, Percent = 12 },
        new VoltagePercent() { Voltage = 3.63, Percent = 13 },
        new VoltagePercent() { Voltage = 3.64, Percent = 14 },
        new VoltagePercent() { Voltage = 3.65, Percent = 15 },
        new VoltagePercent() { Voltage = 3.66, Percent = 16 },
        new VoltagePercent() { Voltage = 3.67, Percent = 17 },
        new VoltagePercent() { Voltage = 3.68, Percent = 18 },
        new VoltagePercent() { Voltage = 3.69, Percent = 19 },
        new VoltagePercent() { Voltage = 3.70, Percent = 20 },
        new VoltagePercent() { Voltage = 3.705, Percent = 21 },
        new VoltagePercent() { Voltage = 3.71, Percent = 22 },
        new VoltagePercent() { Voltage = 3.715, Percent = 23 },
        new VoltagePercent() { Voltage = 3.72, Percent = 24 },
        new VoltagePercent() { Voltage = 3.725, Percent = 25 },
        new VoltagePercent() { Voltage = 3.73, Percent = 26 },
        new VoltagePercent() { Voltage = 3.735, Percent = 27 },
        new VoltagePercent() { Voltage = 3.74, Percent = 28 },
        new VoltagePercent() { Voltage = 3.745, Percent = 29 },
        new VoltagePercent() { Voltage = 3.75, Percent = 30 },
        new VoltagePercent() { Voltage = 3.755, Percent = 31 },
        new VoltagePercent() { Voltage = 3.76, Percent = 32 },
        new VoltagePercent() { Voltage = 3.765, Percent = 33 },
        new VoltagePercent() { Voltage = 3.77, Percent = 34 },
        new VoltagePercent() { Voltage = 3.775, Percent = 35 },
        new VoltagePercent() { Voltage = 3.78, Percent = 36 },
        new VoltagePercent() { Voltage = 3.785, Percent = 37 },
        new VoltagePercent() { Voltage = 3.79, Percent = 38 },
        new VoltagePercent() { Voltage = 3.795, Percent = 39 },
        new VoltagePercent() { Voltage = 3.80, Percent = 40 },
        new VoltagePercent() { Voltage = 3.805, Percent = 41 },
        new VoltagePercent() { Voltage = 3.81, Percent = 42 },
        new VoltagePercent() { Voltage = 3.815, Percent = 43 },
        new VoltagePercent() { Voltage = 3.82, Percent = 44 },
        new VoltagePercent() { Voltage = 3.825, Percent = 45 },
        new VoltagePercent() { Voltage = 3.83, Percent = 46 },
        new VoltagePercent() { Voltage = 3.835, Percent = 47 },
        new VoltagePercent() { Voltage = 3.84, Percent = 48 },
        new VoltagePercent() { Voltage = 3.845, Percent = 49 },
        new VoltagePercent() { Voltage = 3.85, Percent = 50 },
        new VoltagePercent() { Voltage = 3.855, Percent = 51 },
        new VoltagePercent() { Voltage = 3.86, Percent = 52 },
        new VoltagePercent() { Voltage = 3.865, Percent = 53 },
        new VoltagePercent() { Voltage = 3.87, Percent = 54 },
        new VoltagePercent() { Voltage = 3.875, Percent = 55 },
        new VoltagePercent() { Voltage = 3.88, Percent = 56 },
        new VoltagePercent() { Voltage = 3.885, Percent = 57 },
        new VoltagePercent() { Voltage = 3.89, Percent = 58 },
        new VoltagePercent() { Voltage = 3.895, Percent = 59 },
        new VoltagePercent() { Voltage = 3.90, Percent = 60 },
        new VoltagePercent() { Voltage = 3.905, Percent = 61 },
        new VoltagePercent() { Voltage = 3.91, Percent = 62 },
        new VoltagePercent() { Voltage = 3.915, Percent = 63 },
        new VoltagePercent() { Voltage = 3.92, Percent = 64 },
        new VoltagePercent() { Voltage = 3.925, Percent = 65 },
        new VoltagePercent() { Voltage = 3.93, Percent = 66 },
        new VoltagePercent() { Voltage = 3.935, Percent = 67 },
        new VoltagePercent() { Voltage = 3.94, Percent = 68 },
        new VoltagePercent() { Voltage = 3.945, Percent = 69 },
        new VoltagePercent() { Voltage = 3.95, Percent = 70 },
        new VoltagePercent() { Voltage = 3.955, Percent = 71 },
        new VoltagePercent() { Voltage = 3.96, Percent = 72 },
        new VoltagePercent() { Voltage = 3.965, Percent = 73 },
        new VoltagePercent() { Voltage = 3.97, Percent = 74 },
        new VoltagePercent() { Voltage = 3.975, Percent = 75 },
        new VoltagePercent() { Voltage = 3.98, Percent = 76 },
        new VoltagePercent() { Voltage = 3.985, Percent = 77 },
        new VoltagePercent() { Voltage = 3.99, Percent = 78 },
        new VoltagePercent() { Voltage = 3.995, Percent = 79 },
        new VoltagePercent() { Voltage = 4.00, Percent = 80 },
        new VoltagePercent() { Voltage = 4.01, Percent = 81 },
        new VoltagePercent() { Voltage = 4.02, Percent = 82 },
        new VoltagePercent() { Voltage = 4.03, Percent = 83 },
        new VoltagePercent() { Voltage = 4.04, Percent = 84 },
        new VoltagePercent() { Voltage = 4.05, Percent = 85 },
        new VoltagePercent() { Voltage = 4.06, Percent = 86 },
        new VoltagePercent() { Voltage = 4.07, Percent = 87 },
        new VoltagePercent() { Voltage = 4.08, Percent = 88 },
        new VoltagePercent() { Voltage = 4.09, Percent = 89 },
        new VoltagePercent() { Voltage = 4.10, Percent = 90 },
        new VoltagePercent() { Voltage = 4.11, Percent = 91 },
        new VoltagePercent() { Voltage = 4.12, Percent = 92 },
        new VoltagePercent() { Voltage = 4.13, Percent = 93 },
        new VoltagePercent() { Voltage = 4.14, Percent = 94 },
        new VoltagePercent() { Voltage = 4.15, Percent = 95 },
        new VoltagePercent() { Voltage = 4.16, Percent = 96 },
        new VoltagePercent() { Voltage = 4.17, Percent = 97 },
        new VoltagePercent() { Voltage = 4.18, Percent = 98 },
        new VoltagePercent() { Voltage = 4.19, Percent = 99 },
        new VoltagePercent() { Voltage = 4.20, Percent = 100 },
        new VoltagePercent() { Voltage = 4.30, Percent = 100 },
        new VoltagePercent() { Voltage = 4.50, Percent = 0 },
        new VoltagePercent() { Voltage = 5.4, Percent = 5 },
        new VoltagePercent() { Voltage = 5.5, Percent = 10 },
        new VoltagePercent() { Voltage = 5.6, Percent = 20 },
        new VoltagePercent() { Voltage = 5.65, Percent = 30 },
        new VoltagePercent() { Voltage = 5.7, Percent = 40 },
        new VoltagePercent() { Voltage = 5.75, Percent = 50 },
        new VoltagePercent() { Voltage = 5.8, Percent = 60 },
        new VoltagePercent() { Voltage = 5.85, Percent = 70 },
        new VoltagePercent() { Voltage = 5.9, Percent = 80 },
        new VoltagePercent() { Voltage = 5.95, Percent = 90 },
        new VoltagePercent() { Voltage = 6.0, Percent = 100 }
    };
        /// <summary>
        /// Returned for "Gosafe7": eleven points from 5 percent at 3.50 to 100 at 4.20. The gap
        /// between points is not even: 0.10 below 3.70 and above 4.00, 0.05 between them, so 3.75
        /// gives 30 and 4.10 gives 90. No point gives 0 percent; the lowest is 5.
        /// </summary>
        public static List<VoltagePercent> GS7 = new List<VoltagePercent>()
    {
        new VoltagePercent() { Voltage = 3.50, Percent = 5 },
        new VoltagePercent() { Voltage = 3.60, Percent = 10 },
        new VoltagePercent() { Voltage = 3.70, Percent = 20 },
        new VoltagePercent() { Voltage = 3.75, Percent = 30 },
        new VoltagePercent() { Voltage = 3.80, Percent = 40 },
        new VoltagePercent() { Voltage = 3.85, Percent = 50 },
        new VoltagePercent() { Voltage = 3.90, Percent = 60 },
        new VoltagePercent() { Voltage = 3.95, Percent = 70 },
        new VoltagePercent() { Voltage = 4.00, Percent = 80 },
        new VoltagePercent() { Voltage = 4.10, Percent = 90 },
        new VoltagePercent() { Voltage = 4.20, Percent = 100 }
    };
        /// <summary>
        /// Returned for "Gosafe6s". It has the same Percent steps as GS7 (5, 10, 20, then every 10
        /// up to 100), but the voltages stop at 3.9. Above 3.70 they rise in steps of 0.025, so
        /// 3.725 gives 30, 3.80 gives 60 and 3.875 gives 90, where GS7 needs 4.10 for 90.
        /// </summary>
        public static List<VoltagePercent> GS6s = new List<VoltagePercent>()
    {
        new VoltagePercent() { Voltage = 3.50, Percent = 5 },
        new VoltagePercent() { Voltage = 3.60, Percent = 10 },
        new VoltagePercent() { Voltage = 3.70, Percent = 20 },
        new VoltagePercent() { Voltage = 3.725, Percent = 30 },
        new VoltagePercent() { Voltage = 3.75, Percent = 40 },
        new VoltagePercent() { Voltage = 3.775, Percent = 50 },
        new VoltagePercent() { Voltage = 3.80, Percent = 60 },
        new VoltagePercent() { Voltage = 3.825, Percent = 70 },
        new VoltagePercent() { Voltage = 3.85, Percent = 80 },
        new VoltagePercent() { Voltage = 3.875, Percent = 90 },
        new VoltagePercent() { Voltage = 3.9, Percent = 100 }
    };
        /// <summary>
        /// Returned by GetValues for every type string that is not one of the three names it
        /// checks. It spans 2.46 to 3.00, the lowest voltage range of the four tables, and Percent
        /// rises at each entry from 1 to 100; no entry gives 0. The slope changes along the list:
        /// from 2.55 to 2.70 each 0.01 adds three or four percent (2.60 gives 30, 2.65 gives 50),
        /// from 2.70 to 2.80 each 0.01 adds two (2.75 gives 80), and above 2.80 the steps are 0.01
        /// to 0.03 per percent (2.90 gives 95, 3.00 gives 100). From 2.47 to 2.50 the list jumps
        /// 0.03 for one percent.
        /// </summary>
        public static List<VoltagePercent> GS911 = new List<VoltagePercent>()
    {
        new VoltagePercent() { Voltage = 2.46, Percent = 1  },
        new VoltagePercent() { Voltage = 2.47, Percent = 2 },
        new VoltagePercent() { Voltage = 2.50, Percent = 3 },
        new VoltagePercent() { Voltage = 2.51, Percent = 5 },
        new VoltagePercent() { Voltage = 2.52, Percent = 6 },
        new VoltagePercent() { Voltage = 2.53, Percent = 8 },
        new VoltagePercent() { Voltage = 2.54, Percent = 10 },
        new VoltagePercent() { Voltage = 2.55, Percent = 12 },
        new VoltagePercent() { Voltage = 2.56, Percent = 16 },
        new VoltagePercent() { Voltage = 2.57, Percent = 19 },
        new VoltagePercent() { Voltage = 2.58, Percent = 22 },
        new VoltagePercent() { Voltage = 2.59, Percent = 26 },
        new VoltagePercent() { Voltage = 2.60, Percent = 30 },
        new VoltagePercent() { Voltage = 2.61, Percent = 34 },
        new VoltagePercent() { Voltage = 2.62, Percent = 38 },
        new VoltagePercent() { Voltage = 2.63, Percent = 42 },
        new VoltagePercent() { Voltage = 2.64, Percent = 46 },
        new VoltagePercent() { Voltage = 2.65, Percent = 50 },
        new VoltagePercent() { Voltage = 2.66, Percent = 54 },
        new VoltagePercent() { Voltage = 2.67, Percent = 58 },
        new VoltagePercent() { Voltage = 2.68, Percent = 62 },
        new VoltagePercent() { Voltage = 2.69, Percent = 66 },
        new VoltagePercent() { Voltage = 2.70, Percent = 70 },
        new VoltagePercent() { Voltage = 2.71, Percent = 72 },
        new VoltagePercent() { Voltage = 2.72, Percent = 74 },
        new VoltagePercent() { Voltage = 2.73, Percent = 76 },
        new VoltagePercent() { Voltage = 2.74, Percent = 78 },
        new VoltagePercent() { Voltage = 2.75, Percent = 80 },
        new VoltagePercent() { Voltage = 2.76, Percent = 82 },
        new VoltagePercent() { Voltage = 2.77, Percent = 84 },
        new VoltagePercent() { Voltage = 2.78, Percent = 86 },
        new VoltagePercent() { Voltage = 2.79, Percent = 88 },
        new VoltagePercent() { Voltage = 2.80, Percent = 90 },
        new VoltagePercent() { Voltage = 2.82, Percent = 91 },
        new VoltagePercent() { Voltage = 2.84, Percent = 92 },
        new VoltagePercent() { Voltage = 2.86, Percent = 93 },
        new VoltagePercent() { Voltage = 2.88, Percent = 94 },
        new VoltagePercent() { Voltage = 2.90, Percent = 95 },
        new VoltagePercent() { Voltage = 2.91, Percent = 96 },
        new VoltagePercent() { Voltage = 2.94, Percent = 97 },
        new VoltagePercent() { Voltage = 2.96, Percent = 98 },
        new VoltagePercent() { Voltage = 2.99, Percent = 99 },
        new VoltagePercent() { Voltage = 3.00, Percent = 100 }
    };


        /// <summary>
        /// Chooses a table by exact name. A null type throws NullReferenceException at the first
        /// Equals call, because Equals is called on type itself. The caller gets the shared static
        /// list, so it must not add, remove or edit entries unless that change is meant for every
        /// later caller too.
        /// </summary>
        public static List<VoltagePercent> GetValues(string type)
        {
            // string.Equals(string) is an ordinal, case-sensitive match, so "gosafe6" or "Gosafe6
            // " with a trailing space does not match here and ends in the GS911 fallback.
            if (type.Equals("Gosafe6"))
            {
                return GS6;
            }
            // The checks run in order and each one returns on a match, so at most one branch is
            // taken. Because the matches are exact, "Gosafe6s" does not match "Gosafe6" here even
            // though it starts with it.
            if (type.Equals("Gosafe7"))
            {
                return GS7;
            }
            // The else below belongs only to this if, but the two checks above return when they
            // match, so the result is the same as a plain fall-through.
            if (type.Equals("Gosafe6s"))
            {
                return GS6s;
            }
            else
            {
                // Any other value ends here, including an empty string and names that differ only
                // in case or whitespace, so an unknown type gives GS911 and no error.
                return GS911;
            }
        }

    }
}
