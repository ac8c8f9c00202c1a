/*
 * Weighs against the scale on SCALE_PORT, whose reply Module.Load sets through the SCALE_LOAD
 * file. Each test publishes the host's topic and reads the number pad value set before "Refresh
 * Numerator". Each test uses its own key so KEY.json files do not clash, and finalizes in finally
 * so the port is free for the next test.
 */
using System;
using System.Text.RegularExpressions;
using Samba.Presentation.Services;
using Xunit;

namespace MettlerToledoVivaScale.Tests
{
    /// <summary>
    /// Opening the port, weighing and finalizing, against the scale stand-in (run under stubs/scale).
    /// </summary>
    public class WeighTests
    {
        /// <summary>
        /// The request "W" with CR value "True". NothingIsSentWithoutARequestForTheScale shows that
        /// a CR value of "yes", or an empty request, gets no answer.
        /// </summary>
        private readonly ApplicationState _applicationState = new ApplicationState { ScaleDataValue = "W", ScaleDataCRValue = "True" };

        [Fact]
        public void RequestPutsTheWeightIntoTheNumberPad()
        {
            var device = Module.Device("Weigh", Module.ScaleSettings(), _applicationState);
            Assert.True(device.InitializeDevice());
            try
            {
                Module.Load("1.234");
                Assert.Equal("1.234", Module.Weigh(_applicationState));
                // A trailing zero survives: "12.50" comes back unchanged, not as "12.5".
                Module.Load("12.50");
                Assert.Equal("12.50", Module.Weigh(_applicationState));
            }
            finally
            {
                device.FinalizeDevice();
            }
        }

        [Fact]
        public void StatusByteIsLoggedBitByBit()
        {
            var device = Module.Device("Status", Module.ScaleSettings(), _applicationState);
            Assert.True(device.InitializeDevice());
            try
            {
                // Weight, then status: the number pad gets only "0.500", while the log lists the
                // status bits.
                Module.Load("0.500 A");
                var logged = Module.Logged(() => Assert.Equal("0.500", Module.Weigh(_applicationState)));

                Assert.Contains("Bit: [0] - Scale in motion", logged);
                Assert.Contains("Bit: [6] - Normal", logged);
                Assert.DoesNotContain("Over capacity", logged);
            }
            finally
            {
                device.FinalizeDevice();
            }
        }

        [Theory]
        [InlineData(true, "1.234kg")]
        [InlineData(false, null)]
        public void ReplyIsMatchedAfterNewLinesAreRemovedWhenAsked(bool removeNewLines, string expected)
        {
            // With removal, the reply matches "[0-9.]+kg$" and the number pad gets the whole
            // match, unit included. Without removal there is no match and no refresh, so Weigh
            // returns null after its wait.
            var settings = Module.ScaleSettings($", \"MatchPattern\": \"[0-9.]+kg$\", \"RemoveNewLineChrs\": {removeNewLines.ToString().ToLower()}");
            var device = Module.Device("NewLines", settings, _applicationState);
            Assert.True(device.InitializeDevice());
            try
            {
                Module.Load("1.234");
                Assert.Equal(expected, Module.Weigh(_applicationState, seconds: 2));
            }
            finally
            {
                device.FinalizeDevice();
            }
        }

        [Fact]
        public void NothingIsSentWithoutARequestForTheScale()
        {
            // Debug logging is on, so any sent request would show up as a "Sending" line.
            var device = Module.Device("NoRequest", Module.ScaleSettings(", \"EnableDebugLogging\": true"), _applicationState);
            Assert.True(device.InitializeDevice());
            try
            {
                // A topic other than "ScaleDeviceData" gets no answer.
                Assert.Null(Module.Weigh(_applicationState, "Other Topic", 1));
                _applicationState.ScaleDataCRValue = "yes";
                Assert.Null(Module.Weigh(_applicationState, seconds: 1));
                // With an empty request, the device logs a warning and sends nothing.
                _applicationState.ScaleDataValue = "";
                var logged = Module.Logged(() => Assert.Null(Module.Weigh(_applicationState, seconds: 1)));

                Assert.Contains("[WARNING]  No init string specified.", logged);
                Assert.DoesNotContain("Sending", logged);
            }
            finally
            {
                device.FinalizeDevice();
            }
        }

        [Fact]
        public void PortThatFailsToOpenShowsAPopup()
        {
            // Zero stop bits pass the settings check, but the port fails to open. Initialize
            // returns false with a popup and a SEVERE entry.
            var device = Module.Device("StopBitsZero", Module.ScaleSettings(", \"StopBits\": \"0\""), _applicationState);
            var initialized = true;
            string logged = null;

            var shown = Module.Shown(() => logged = Module.Logged(() => initialized = device.InitializeDevice()));

            Assert.False(initialized);
            Assert.StartsWith("Scale Error: Unable to create port.", shown);
            Assert.Contains("[SEVERE]  Unable to open port.", logged);
        }

        [Fact]
        public void FinalizedDeviceNoLongerAnswersTheHost()
        {
            var device = Module.Device("Finalize", Module.ScaleSettings(), _applicationState);
            Assert.True(device.InitializeDevice());
            device.FinalizeDevice();

            // After finalizing, the device no longer answers the event within one second.
            Assert.Null(Module.Weigh(_applicationState, seconds: 1));

            Assert.True(device.InitializeDevice());
            // Initialized again without finalizing, the device must still answer only once.
            Assert.True(device.InitializeDevice());
            try
            {
                Module.Load("1.234");
                var logged = Module.Logged(() => Assert.Equal("1.234", Module.Weigh(_applicationState)));

                // One request gives one BEGIN in the log, so the second initialize did not add a
                // second answer.
                Assert.Single(Regex.Matches(logged, "BEGIN"));
            }
            finally
            {
                device.FinalizeDevice();
            }
        }
    }
}
