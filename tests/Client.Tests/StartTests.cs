/*
 * Checks that a start without saved data opens sign-in with an empty login and unchecked Save
 * password, that first-run settings disable auto sign-in but colour the track, and that unit
 * models load.
 */
using AlsaRex.Helpers;
using AlsaRex.Pages;
using Xunit;

namespace Client.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsSignInWithFirstRunSettingsAndLoadsModels()
        {
            var phone = AppFixture.Start();
            var screen = phone.Run("");
            Assert.IsType<PageAuth>(phone.Page);
            Assert.Contains("entry [Login] \"\"", screen);
            Assert.Contains("checker [ ] Save password", screen);
            Assert.Contains("button \"Register\"", screen);
            Assert.False(ProgramData.Settings.AutoSignIn);
            Assert.True(ProgramData.Settings.ColorizedTrack);
            Assert.NotEmpty(ProgramData.UnitsInfo);
        }
    }
}
