/*
 * Drives a scale on a serial port as a host device. Initialization validates the saved serial
 * settings, opens the port and subscribes to the host's generic event stream. A "ScaleDeviceData"
 * event makes the device write an init string, taken from the application state, to the port. The
 * scale's reply is handled in the DataReceived callback: the status byte after STX is logged bit
 * by bit, then the text is optionally stripped of line breaks and matched against the configured
 * regex. Only a match is pushed into the number pad, followed by a "Refresh Numerator" event.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.Events;
using Samba.Presentation.Common;
using Samba.Presentation.Common.Services;
using Samba.Presentation.Services;
using Samba.Presentation.Services.Common;
using Samba.Services.Common.Device;

namespace SYRIVO.SambaModules.MettlerToledoVivaScale
{
    public sealed class VivaScaleDevice : AbstractDevice
    {
        private readonly IApplicationStateSetter _applicationStateSetter;
        private readonly IApplicationState _applicationState;
        private readonly VivaScaleSettings _settings;
        private SerialPort _port;
        private Regex _regEx;

        public VivaScaleDevice(string key, string name, IApplicationState applicationState, IApplicationStateSetter applicationStateSetter) : base(name, key)
        {
            _applicationStateSetter = applicationStateSetter;
            _applicationState = applicationState;
            // Settings are loaded once here. Every later DoInitialize validates this same object.
            _settings = LoadSettings<VivaScaleSettings>();
        }

        /// <summary>
        /// Unhooks the handlers before closing so no DataReceived callback or host event runs
        /// against a closed or nulled port.
        /// </summary>
        protected override void DoFinalize()
        {
            if (_port != null)
            {
                _port.DataReceived -= SerialDataReceivedHandler;
                EventServiceFactory.EventService.GetEvent<GenericEvent<EventAggregator>>().Unsubscribe(OnDeviceEvent);
                _port.Close();
                _port.Dispose();
                _port = null;
            }
        }

        /// <summary>
        /// All validation errors are collected before returning, so one popup lists every problem.
        /// The method returns false on any validation error or if the port fails to open.
        /// </summary>
        protected override bool DoInitialize()
        {
            // validate port settings
            var portName = string.Empty;
            var baudRate = 0;
            var dataBits = 0;
            StopBits stopBit = StopBits.None;
            Parity parityBit = Parity.None;
            var errors = new List<string>();

            // COM port
            if (string.IsNullOrWhiteSpace(_settings.Port))
            {
                errors.Add("COM port not set.");
            }
            else
            {
                // SerialPorts is the list of port names captured when the settings object was
                // built, so a port added after that is reported as not found.
                if (!_settings.SerialPorts.Contains(_settings.Port))
                {
                    errors.Add($"[{_settings.Port}] not found.");
                }
                else
                {
                    portName = _settings.Port;
                }
            }

            // Baud rate
            if (string.IsNullOrWhiteSpace(_settings.Baud))
            {
                errors.Add("Baud rate not set.");
            }
            else
            {
                // Any integer is accepted here, not only the baud rates offered in the settings
                // list.
                if (!int.TryParse(_settings.Baud, out int baud))
                {
                    errors.Add($"Baud rate [{_settings.Baud}] is invalid.");
                }
                else
                {
                    baudRate = baud;
                }
            }

            // Data bits
            if (string.IsNullOrWhiteSpace(_settings.DataBits))
            {
                errors.Add("Data bits not set.");
            }
            else
            {
                if (!int.TryParse(_settings.DataBits, out int data))
                {
                    errors.Add($"Data bits [{_settings.DataBits}] is invalid.");
                }
                else if (data < 5 || data > 8)
                {
                    errors.Add($"Data bits [{_settings.DataBits}] is out of range.  (valid range 5 - 8)");
                }
                else
                {
                    dataBits = data;
                }
            }

            // Stop bits
            if (string.IsNullOrWhiteSpace(_settings.StopBits))
            {
                errors.Add("Stop bits not set.");
            }
            else
            {
                if (!decimal.TryParse(_settings.StopBits, out decimal stopBits))
                {
                    errors.Add($"Stop bits [{_settings.StopBits}] is invalid.");
                }
                else if (stopBits != 0 && stopBits != 1 && stopBits != 1.5M && stopBits != 2)
                {
                    errors.Add($"Stop bits [{_settings.StopBits}] is out of range.  (valid options 0, 1, 1.5, 2)");
                }
                else
                {
                    // The StopBits enum has One = 1 and Two = 2 but OnePointFive = 3. So 1.5 is
                    // first replaced by 3, and then the cast turns "1.5" into OnePointFive and "2"
                    // into Two.
                    if (stopBits == 1.5M)
                    {
                        stopBits = (int)StopBits.OnePointFive;
                    }

                    stopBit = (StopBits)decimal.ToInt32(stopBits);
                }
            }

            // Parity
            if (string.IsNullOrWhiteSpace(_settings.Parity))
            {
                errors.Add("Parity not set.");
            }
            else
            {
                // This overload matches names case-sensitively, so "Even" parses and "even" is
                // reported as invalid.
                if (!Enum.TryParse(_settings.Parity, out Parity parity))
                {
                    errors.Add($"Parity value [{_settings.Parity}] is not valid.");
                }
                else
                {
                    parityBit = parity;
                }
            }

            // RegularExpression
            if (!string.IsNullOrWhiteSpace(_settings.MatchPattern) && !_settings.MatchPattern.IsValidRegex())
            {
                // A blank pattern is not an error here; only a non-blank pattern that fails to
                // compile is.
                errors.Add($"RegEx pattern [{_settings.MatchPattern}] is not valid.");
            }
            else
            {
                // No pattern leaves no regex, so nothing reaches the number pad.
                _regEx = string.IsNullOrWhiteSpace(_settings.MatchPattern) ? null : new Regex(_settings.MatchPattern);
            }

            if (errors.Count > 0)
            {
                // The errors are joined with newlines after a single heading, one line per failed
                // setting.
                var errorMessage = $"The following errors were detected: {string.Join(Environment.NewLine, errors)}";
                Logger.Log(Logger.Level.Error, errorMessage);
                InteractionService.UserIntraction.DisplayPopup(string.Empty, "Scale Error", errorMessage, "DarkRed", null, null);
                return false;
            }

            // Attempt to open port
            try
            {
                // A device initialized again first releases its old port and subscription.
                DoFinalize();
                _port = new SerialPort(portName, baudRate, parityBit, dataBits, stopBit);
                _port.DataReceived += SerialDataReceivedHandler;
                _port.Open();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Severe, "Unable to open port.", e);
                InteractionService.UserIntraction.DisplayPopup(string.Empty, "Scale Error", "Unable to create port.\n" + e.Message + "\nSee log file.", "DarkRed", null, null);
                return false;
            }

            // The subscription is made only after the port opened successfully. A failed open
            // therefore leaves no event handler pointing at the port.
            EventServiceFactory.EventService.GetEvent<GenericEvent<EventAggregator>>().Subscribe(OnDeviceEvent);

            return true;
        }

        private string PrepareInitString()
        {
            // A carriage return is appended only when ScaleDataCRValue parses as true, e.g. "True"
            // or "true". With no value set, null is returned and nothing is sent.
            if (!string.IsNullOrWhiteSpace(_applicationState.ScaleDataValue))
            {
                var stringData = _applicationState.ScaleDataValue;
                if (bool.TryParse(_applicationState.ScaleDataCRValue, out bool cr) && cr)
                {
                    stringData += "\r";
                }

                return stringData;
            }

            if (_settings.EnableDebugLogging)
            {
                Logger.Log(Logger.Level.Warning, "No init string specified.  Check action parameters.");
            }

            return null;
        }

        private void OnDeviceEvent(EventParameters<EventAggregator> obj)
        {
            // Other topics are ignored. The BEGIN marker is logged whatever EnableDebugLogging
            // says, and it pairs with the END marker in the receive handler.
            if (obj.Topic == "ScaleDeviceData")
            {
                Logger.Log(Logger.Level.Debug, "----------------------------BEGIN----------------------------");

                SendInitStringToPort();
            }
        }

        private void SendInitStringToPort()
        {
            var serialData = PrepareInitString();
            if (!string.IsNullOrWhiteSpace(serialData))
            {
                if (_settings.EnableDebugLogging)
                {
                    Logger.Log(Logger.Level.Debug, $"Sending [{serialData}] to port [{_settings.Port}]");
                }

                // The scale's reply arrives asynchronously through SerialDataReceivedHandler, not
                // as a return value here.
                _port.Write(serialData);
            }
        }

        private void SerialDataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // https://viva.manuals.prodn.mt.com/manual/chapter-9-vga-5-1-1/page-9-11/
            var data = new byte[_port.BytesToRead];
            // Only the bytes available when the callback fires are read. A reply split across
            // several callbacks is handled piece by piece, each with its own match attempt and END
            // marker.
            _port.Read(data, 0, data.Length);
            var dataDecoded = Encoding.UTF8.GetString(data);
            // For example, bytes 0x02 0x41 become "02 41".
            var hexString = BitConverter.ToString(data).Replace('-', ' ');

            // Status is decoded only when the chunk starts with STX (0x02) and at least one byte
            // follows it. These status lines are logged even when debug logging is off.
            if (data.Length >= 2 && data[0] == 0x02)
            {
                // get status from the byte after STX
                // http://www.asciitable.com/
                var bits = Convert.ToString(data[1], 2).PadLeft(8, '0');
                Logger.Log(Logger.Level.Debug, $"Status byte: [{bits}]");
                // The bit string runs from the most significant bit to the least. Position i-1
                // reads character bits.Length-i, so position 0 is the last character. For example,
                // 0x41 gives "01000001", which logs position 6 "Normal" and position 0 "Scale in
                // motion".
                for (var i = bits.Length; i > 0; i--)
                {
                    var position = i - 1;
                    var bit = bits[bits.Length - i];

                    var message = GetStatusMessage(position, bit);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        Logger.Log(Logger.Level.Debug, $"Bit: [{position}] - {message}");
                    }
                }
            }

            if (_settings.EnableDebugLogging)
            {
                Logger.Log(Logger.Level.Debug, $"Data length: [{data.Length}]");
                Logger.Log(Logger.Level.Debug, $"HEX string: [{hexString}]");
                Logger.Log(Logger.Level.Debug, $"Decoded bytes: [{dataDecoded}]");
            }

            var procData = dataDecoded;
            // Line breaks are removed before matching, so the pattern does not need to allow for
            // them.
            if (_settings.RemoveNewLineChrs)
            {
                procData = dataDecoded.Replace("\r", "").Replace("\n", "");
            }

            var match = false;
            if (_regEx != null)
            {
                // Only the first match is used. With the default pattern, "  1.250 kg" yields
                // "1.250".
                var result = _regEx.Match(procData);
                if (result.Success)
                {
                    if (_settings.EnableDebugLogging)
                    {
                        Logger.Log(Logger.Level.Debug, $"Matched: [{result.Value}]");
                    }

                    procData = result.Value;
                    match = true;
                }
                else if (_settings.EnableDebugLogging)
                {
                    Logger.Log(Logger.Level.Debug, "No match found.");
                }
            }

            // Without a regex or without a match, the number pad is left unchanged.
            if (match)
            {
                if (_settings.EnableDebugLogging)
                {
                    Logger.Log(Logger.Level.Debug, $"Data sent to POS: [{procData}]");
                }

                // send result to pos
                _applicationStateSetter.SetNumberpadValue(procData);

                // refresh numerator
                EventServiceFactory.EventService.PublishEvent("Refresh Numerator");
            }

            Logger.Log(Logger.Level.Debug, "-----------------------------END-----------------------------");
        }

        protected override DeviceType GetDeviceType()
        {
            return DeviceType.Scale;
        }

        protected override AbstractSettings GetSettings()
        {
            return _settings;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnValidateSettings()
        {
            base.OnValidateSettings();
        }

        /// <summary>
        /// Returning false means the host offers no test action for this device.
        /// </summary>
        public override bool GetCanTest()
        {
            return false;
        }

        /// <summary>
        /// Returns null for clear bits and for bit 7. The default branch is reached only for
        /// positions outside 0–7, which the caller's loop never passes.
        /// </summary>
        private string GetStatusMessage(int position, char bit)
        {
            //Bit Signal Status
            //0     1   Scale in motion
            //1     1   Over capacity
            //2     1   Under zero
            //3     1   Outside zero capture range
            //4     1   Centre of zero
            //5     1   Net weight
            //6     1   Normal
            //7     0   A0 always zero
            switch (position)
            {
                case 0:
                    return bit == '1' ? "Scale in motion" : null;
                case 1:
                    return bit == '1' ? "Over capacity" : null;
                case 2:
                    return bit == '1' ? "Under zero" : null;
                case 3:
                    return bit == '1' ? "Outside zero capture range" : null;
                case 4:
                    return bit == '1' ? "Centre of zero" : null;
                case 5:
                    return bit == '1' ? "Net weight" : null;
                case 6:
                    return bit == '1' ? "Normal" : null;
                case 7:
                    return null; // always 0;
                default:
                    return $"Position {position} not found";
            }
        }
    }
}
