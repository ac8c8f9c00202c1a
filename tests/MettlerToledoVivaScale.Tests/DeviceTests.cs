/*
 * Builds the device through the module's MEF export and checks its name, key and type. Also checks
 * that initializing with absent, unreachable or malformed settings returns false, shows one popup
 * and logs the same message as an error.
 */
using System;
using Samba.Presentation.Services;
using Samba.Services.Common.Device;
using Xunit;

namespace MettlerToledoVivaScale.Tests
{
    /// <summary>
    /// Device type, settings and their checks on initialize.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void FactoryFoundThroughMefMakesAScaleForTheKey()
        {
            // Module.Factory takes the single IDeviceFactory export, so a second export would fail
            // here.
            var factory = Module.Factory(new ApplicationState());
            var device = factory.GetGenerateDeviceFunction()("Scale1");

            Assert.Equal("Mettler Toledo Viva Scale", factory.Name);
            Assert.Equal("Scale1", device.Key);
            Assert.Equal(DeviceType.Scale, device.DeviceType);
            Assert.False(device.GetCanTest());
        }

        /// <summary>
        /// Each row gives a key, the KEY.json text and the expected problems joined by "|", in the
        /// order they are reported. A null text means no file, so the settings' defaults hold.
        /// </summary>
        [Theory]
        [InlineData("NoSettings", null, "COM port not set.")]
        [InlineData("MissingPort", "{\"Port\": \"/dev/ttyNONE\"}", "[/dev/ttyNONE] not found.")]
        [InlineData("WrongSettings", "{\"Port\": \" \", \"Baud\": \"fast\", \"DataBits\": \"9\", \"StopBits\": \"3\", \"Parity\": \"even\", \"MatchPattern\": \"[\"}",
            "COM port not set.|Baud rate [fast] is invalid.|Data bits [9] is out of range.  (valid range 5 - 8)|Stop bits [3] is out of range.  (valid options 0, 1, 1.5, 2)|Parity value [even] is not valid.|RegEx pattern [[] is not valid.")]
        public void InitializeShowsEveryProblemInOnePopup(string key, string settings, string problems)
        {
            var device = Module.Device(key, settings, new ApplicationState());
            var initialized = true;
            string logged = null;

            // Logged runs inside Shown, so one InitializeDevice call yields both the popup text
            // and the new log text.
            var shown = Module.Shown(() => logged = Module.Logged(() => initialized = device.InitializeDevice()));

            var message = "The following errors were detected: " + problems.Replace("|", Environment.NewLine);
            Assert.False(initialized);
            Assert.Equal($"Scale Error: {message}{Environment.NewLine}", shown);
            // EndsWith, because each log entry starts with a timestamp before the level tag.
            Assert.EndsWith($"  [ERROR]  {message}{Environment.NewLine}", logged);
        }
    }
}
