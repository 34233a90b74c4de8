/*
 * Defines the device commands the app can build. CommandBase holds a format string, the parameter
 * values, and per-parameter labels and keyboards; each subclass sets these in its constructor for
 * one command. The Command property merges Params into CommandFormat by position with
 * string.Format, and ToString returns that text. The base constructor creates every list empty and
 * sets the type to Standart, so subclasses only add to them. Params is filled from outside before
 * the text is read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.DataClasses
{
    /// <summary>
    /// Base for all the command definitions here. Subclasses differ only in the values their
    /// constructors set, not in behavior, since none overrides a member.
    /// </summary>
    public class CommandBase
    {
        public string DisplayName { get; set; }
        public List<string> SupportByModels;
        /// <summary>
        /// Composite format whose {n} placeholders take Params[n]. A placeholder may repeat, and a
        /// format with no placeholders, such as PRQ, yields fixed text.
        /// </summary>
        public string CommandFormat { get; set; }
        /// <summary>
        /// Values for the placeholders. The list is empty after construction, because none of these
        /// constructors adds a value.
        /// </summary>
        public List<string> Params { get; set; }
        /// <summary>
        /// Labels for the parameters by position, mostly taken from localized resources.
        /// </summary>
        public List<string> ParamsNames { get; set; }
        /// <summary>
        /// Keyboard for each parameter by position. Among these classes only the phone number,
        /// password and time zone commands add one, so the list is empty for the rest.
        /// </summary>
        public List<Keyboard> ParamsKeyboards { get; set; }
        /// <summary>
        /// Stays Standart for the number, password, time zone, balance update and location
        /// commands. Every other subclass here sets its own value.
        /// </summary>
        public CommandTypes CommandType { get; set; }

        /// <summary>
        /// Creating every list here lets subclass constructors call Add and AddRange without null
        /// checks, since this constructor runs before theirs.
        /// </summary>
        public CommandBase()
        {
            SupportByModels = new List<string>();
            Params = new List<string>();
            ParamsNames = new List<string>();
            ParamsKeyboards = new List<Keyboard>();
            CommandType = CommandTypes.Standart;
        }

        /// <summary>
        /// Example: CommandSetNumber with Params holding 123 gives UNO;123, and the location
        /// command with empty Params gives PRQ.
        /// </summary>
        public string Command
        {
            get
            {
                // Formats when there are no params or every param is set; if any param is null it
                // returns "no params". Each param fills the placeholder of its index.
                if (Params.Count <= 0 || Params.All(p => p != null)) return string.Format(CommandFormat, Params.ToArray());
                return "no params";
            }
        }

        /// <summary>
        /// String conversion returns the built command text, so any code that turns the object into
        /// a string gets Command.
        /// </summary>
        public override string ToString()
        {
            return Command;
        }
    }

    public class CommandSetNumber : CommandBase
    {
        public CommandSetNumber()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79", "G626", "911" });
            DisplayName = Resx.AppResources.TitleCommandSetPhone;
            CommandFormat = "UNO;{0}";
            ParamsNames.Add(Resx.AppResources.RegDeviceSim);
            ParamsKeyboards.Add(Keyboard.Telephone);
        }
    }

    public class CommandSetPassword : CommandBase
    {
        public CommandSetPassword()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79", "G626", "911" });
            DisplayName = Resx.AppResources.TitleCommandSetPassword;
            CommandFormat = "UPW;{0}";
            ParamsNames.Add(Resx.AppResources.Password);
            ParamsKeyboards.Add(Keyboard.Telephone);
        }
    }

    public class CommandSetTimeZone : CommandBase
    {
        public CommandSetTimeZone()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79", "G626", "911" });
            DisplayName = Resx.AppResources.TitleCommandSetTimeZone;
            CommandFormat = "TZN;{0}";
            ParamsNames.Add(Resx.AppResources.TimeZone);
            ParamsKeyboards.Add(Keyboard.Numeric);
        }
    }

    public class CommandUpdateBalance1000 : CommandBase
    {
        public CommandUpdateBalance1000()
        {
            SupportByModels.AddRange(new string[] { "G626" });
            DisplayName = Resx.AppResources.TitleCommandUpdateBalance;
            CommandFormat = "BLC;{0};1";
        }
    }

    public class CommandUpdateBalanceOther : CommandBase
    {
        public CommandUpdateBalanceOther()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79" });
            DisplayName = Resx.AppResources.TitleCommandUpdateBalance;
            // One value fills both {0} places. With Params holding *100#, the result is
            // BLS;*100#;0D;0,BLS;*100#;1D;0.
            CommandFormat = "BLS;{0};0D;0,BLS;{0};1D;0";
        }
    } 

    public class CommandUpdateLocation : CommandBase
    {
        public CommandUpdateLocation()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79", "G626", "911" });
            DisplayName = Resx.AppResources.TitleCommandUpdateLocation;
            CommandFormat = "PRQ";
        }
    }

    public class CommandLockEngine : CommandBase
    {
        public CommandLockEngine()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a" });
            DisplayName = Resx.AppResources.TitleCommandLockEngine;
            CommandFormat = "DOO0;{0}";
            CommandType = CommandTypes.LockUnlockEngine;
        }
    }

    public class CommandBlockWorkMode : CommandBase
    {
        public CommandBlockWorkMode()
        {
            SupportByModels.AddRange(new string[] { "G626" });
            DisplayName = Resx.AppResources.TitleCommandBlockWorkMode;
            CommandFormat = "DMD;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockWorkModeParam);
            CommandType = CommandTypes.BlockWorkMode;
        }
    }

    public class CommandBlockDataMode : CommandBase
    {
        public CommandBlockDataMode()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandBlockDataMode;
            // Two placeholders take Params[0] and Params[1]. For example, 1 and 60 give MOD;1;60.
            CommandFormat = "MOD;{0};{1}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockDataModeP1);
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockDataModeP2);
            CommandType = CommandTypes.BlockDataMode;
        }
    }

    public class CommandSmsFormat : CommandBase
    {
        public CommandSmsFormat()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandSmsFormat;
            CommandFormat = "SMS;{0};{1}";
            ParamsNames.Add(Resx.AppResources.TitleCommandSmsFormatP1);
            ParamsNames.Add(Resx.AppResources.TitleCommandSmsFormatP2);
            CommandType = CommandTypes.SmsFormat;
        }
    }

    public class CommandBlockWorkTime : CommandBase
    {
        public CommandBlockWorkTime()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandBlockWorkTime;
            CommandFormat = "HTM;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockWorkTimeP);
            CommandType = CommandTypes.BlockWorkTime;
        }
    }

    public class CommandBlockMove : CommandBase
    {
        public CommandBlockMove()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandBlockMove;
            // The format has one placeholder while two labels are added. string.Format ignores
            // extra arguments, so only Params[0] reaches the text.
            CommandFormat = "MOT;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockMoveP1);
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockMoveP2);
            CommandType = CommandTypes.MotionSensor;
        }
    }

    public class CommandMotionSensorInterval : CommandBase
    {
        public CommandMotionSensorInterval()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandBlockMoveIntervar;
            CommandFormat = "MTP;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBlockMoveIntervarP);
            CommandType = CommandTypes.MotionSensorInterval;
        }
    }

    public class CommandUssdSet : CommandBase
    {
        public CommandUssdSet()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandUssdSet;
            CommandFormat = "BLC;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandUssdSetP);
            CommandType = CommandTypes.SetUSSD;
        }
    }

    public class CommandBalanceMin : CommandBase
    {
        public CommandBalanceMin()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandBalance;
            CommandFormat = "BAL;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandBalanceP);
            CommandType = CommandTypes.SetMinBalance;
        }
    }

    public class CommandSnuper : CommandBase
    {
        public CommandSnuper()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandSnuper;
            CommandFormat = "SNP;{0};{1}";
            ParamsNames.Add(Resx.AppResources.TitleCommandSnuperP1);
            ParamsNames.Add(Resx.AppResources.TitleCommandSnuperP2);
            // Adds an empty third label. The format uses only {0} and {1}, so a third Params value
            // never shows in the text, yet a null there still makes Command return no params.
            ParamsNames.Add("");
            CommandType = CommandTypes.Snuper;
        }
    }

    public class CommandSOS : CommandBase
    {
        public CommandSOS()
        {
            SupportByModels.AddRange(new string[] { "911" });
            DisplayName = Resx.AppResources.TitleCommandSOS;
            CommandFormat = "SOS;{0}";
            ParamsNames.Add(Resx.AppResources.TitleCommandSOSP);
            CommandType = CommandTypes.SOS;
        }
    }

    public class CommandOdomert : CommandBase
    {
        public CommandOdomert()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79" });
            DisplayName = Resx.AppResources.TitleCommandOdometr;
            CommandFormat = "MGS;{0}";
            ParamsNames.Add(Resx.AppResources.TitleKm);
            CommandType = CommandTypes.Odometr;
        }
    }

    public class CommandMachineHours : CommandBase
    {
        public CommandMachineHours()
        {
            SupportByModels.AddRange(new string[] { "G3s", "G6s", "G3a", "G7S", "G79" });
            DisplayName = Resx.AppResources.TitleCommandMachineHours;
            // Only the first two fields vary, and the :0;0 tail is fixed. Params 120 and 30 give
            // ETS;120:30:0;0.
            CommandFormat = "ETS;{0}:{1}:0;0";
            ParamsNames.Add(Resx.AppResources.TitleCommandMachineHoursP1);
            ParamsNames.Add(Resx.AppResources.TitleCommandMachineHoursP2);
            CommandType = CommandTypes.MachineHours;
        }
    }
}
