using Xunit;

namespace Launcher.Tests
{
    public class AppStatusTests
    {
        /// <summary>
        /// Without the Steam API only the installed flag counts. With it but logged off the status
        /// is UNKNOWN. Logged on: installed gives PLAY, purchased &gt; 0 gives INSTALL, and 0 gives
        /// BUY.
        /// </summary>
        [Theory]
        [InlineData(true, 0, false, false, AppStatus.APP_STATUS.INSTALLED)]
        [InlineData(false, 5, false, true, AppStatus.APP_STATUS.NOT_INSTALL)]
        [InlineData(true, 5, true, false, AppStatus.APP_STATUS.UNKNOWN)]
        [InlineData(true, 0, true, true, AppStatus.APP_STATUS.PLAY)]
        [InlineData(false, 5, true, true, AppStatus.APP_STATUS.INSTALL)]
        [InlineData(false, 0, true, true, AppStatus.APP_STATUS.BUY)]
        public void GetStatusAnswersForItsInputs(bool installed, long purchased, bool steamApi, bool loggedOn, AppStatus.APP_STATUS expected)
        {
            Assert.Equal(expected, AppStatus.GetStatus(installed, purchased, steamApi, loggedOn).Status);
        }
    }
}
