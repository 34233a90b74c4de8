/*
 * Checks model rules with no screen involved: unit status colour from position age, speed and
 * ignition, battery percent from per-type voltage tables, taring of raw values, and the phone,
 * password, login and email validators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlsaRex.DataClasses;
using AlsaRex.Exts;
using AlsaRex.Helpers;
using AlsaRex.Model;
using Xunit;

namespace Client.Tests
{
    public class RuleTests
    {
        static Unit UnitAt(int minutesAgo, float speed, bool? ignition = null, bool? sensing = null)
        {
            // Minutes give the age of the last position; ignition is the position's reading and
            // sensing fills Capabilities.Ignition, both null unless given.
            return new Unit
            {
                LastPosition = new Position { SentOn = DateTime.UtcNow.AddMinutes(-minutesAgo), Speed = speed, Ignition = ignition },
                Capabilities = new Capabilities { Ignition = sensing }
            };
        }

        [Fact]
        public void StatusFollowsAgeSpeedAndIgnition()
        {
            Assert.Equal(UnitStatus.Black, new Unit().GetStatus());
            Assert.Equal(UnitStatus.Red, UnitAt(11, 60).GetStatus());
            Assert.Equal(UnitStatus.Green, UnitAt(1, 5).GetStatus());
            // A stopped unit is Orange only when ignition reads off and its capabilities report
            // ignition; otherwise it is Blue.
            Assert.Equal(UnitStatus.Orange, UnitAt(1, 0, false, true).GetStatus());
            Assert.Equal(UnitStatus.Blue, UnitAt(1, 0, false, false).GetStatus());
            Assert.Equal(UnitStatus.Blue, UnitAt(1, 0, true, true).GetStatus());
            // Status is also found from Positions when LastPosition is unset.
            Assert.Equal(UnitStatus.Green, new Unit { Positions = new List<Position> { new Position { SentOn = DateTime.UtcNow, Speed = 5 } } }.GetStatus());
        }

        [Fact]
        public void BatteryPercentUsesTheTableOfTheUnitsType()
        {
            var unit = new Unit { Type = "Gosafe6s", LastPosition = new Position { Battery = 3.8 } };
            // ProgramData.Units is shared static state, set before LastPos is read and replacing
            // whatever earlier tests left there.
            ProgramData.Units = new ObservableCollection<Unit> { unit };
            Assert.Equal(60, unit.LastPos.BatteryPercent);
            unit.LastPosition.Battery = 3.0;
            // 3.0 V yields the percent of the type's first table row.
            Assert.Equal(BatteryPercentExt.GetValues("Gosafe6s")[0].Percent, unit.LastPos.BatteryPercent);
            unit.Type = "Gosafe7";
            unit.LastPosition.Battery = 4.3;
            Assert.Equal(100, unit.LastPos.BatteryPercent);
        }

        [Fact]
        public void TareInterpolatesBetweenPointsAndScalesOutside()
        {
            var unit = new Unit { Taring = new List<Taring> { new Taring { Input = 300, Output = 50 }, new Taring { Input = 100, Output = 10 } } };
            // Points come unordered; 200 lies between 100 giving 10 and 300 giving 50, so 10 +
            // 100·40/200 = 30, while 80 lies below and scales as 80·10/100 = 8.
            Assert.Equal(30, unit.GetTared(0, 200));
            Assert.Equal(50, unit.GetTared(0, 300));
            Assert.Equal(8, unit.GetTared(0, 80));
            Assert.Equal(0, unit.GetTared(0, double.NaN));
            // With first argument 1 the value comes back untouched.
            Assert.Equal(200, unit.GetTared(1, 200));
        }

        [Theory]
        [InlineData("+79991234567", true)]
        [InlineData("89991234567", true)]
        [InlineData("12345", false)]
        [InlineData("+7 999 123", false)]
        public void PhoneNumberCheck(string text, bool valid)
        {
            Assert.Equal(valid, text.IsPhoneNumber());
        }

        [Fact]
        public void PasswordLoginAndEmailChecks()
        {
            Assert.True("0000".IsPassword4());
            Assert.False("00000".IsPassword4());
            Assert.False("ab12".IsPassword4());
            Assert.True("ivan_2".IsLoginValid());
            Assert.False("2ivan".IsLoginValid());
            Assert.False("iv an".IsLoginValid());
            Assert.True("a.b@mail.com".IsEmailAddress());
            Assert.False("a.b@mail".IsEmailAddress());
        }
    }
}
