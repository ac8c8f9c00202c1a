/*
 * Holds the scale's serial configuration for the host's settings editor. Each serial setting lives
 * in a NameWithValue: the hidden string property that the device reads exposes its Text, while the
 * visible list property shows the same object with choices filled in by the constructor. Defaults
 * are 9600 baud, 7 data bits, 1 stop bit, even parity, no port, and a pattern that matches a
 * decimal number such as "12.50".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using Samba.Presentation.Common;
using Samba.Presentation.Common.ModelBase;
using Samba.Services.Common.Device;

namespace SYRIVO.SambaModules.MettlerToledoVivaScale
{
    public class VivaScaleSettings : AbstractSettings
    {
        /// <summary>
        /// These lists only fill the editor's choices. The device itself checks baud as any
        /// integer, data bits as 5–8 and stop bits as 0, 1, 1.5 or 2.
        /// </summary>
        private readonly List<string> _validBaudRates = new List<string>() { "1200", "2400", "9600", "19200" };
        private readonly List<string> _validDataBits = new List<string>() { "5", "6", "7", "8" };
        private readonly List<string> _validStopBits = new List<string>() { "0", "1", "1.5", "2" };

        private readonly NameWithValue _ports = new NameWithValue();
        private readonly NameWithValue _baudRates = new NameWithValue();
        private readonly NameWithValue _dataBits = new NameWithValue();
        private readonly NameWithValue _stopBits = new NameWithValue();
        private readonly NameWithValue _parity = new NameWithValue();

        [Browsable(false)]
        public List<string> SerialPorts { get; } = SerialPort.GetPortNames().ToList();

        [Browsable(false)]
        public List<string> Parities { get; } = Enum.GetNames(typeof(Parity)).ToList();

        [DisplayName("RegEx Match Pattern")]
        public string MatchPattern { get; set; } = @"[0-9]+\.[0-9]+";

        public VivaScaleSettings()
        {
            PortsList.UpdateValues(SerialPorts);
            BaudRatesList.UpdateValues(_validBaudRates);
            DataBitsList.UpdateValues(_validDataBits);
            StopBitsList.UpdateValues(_validStopBits);
            ParitiesList.UpdateValues(Parities);
            Baud = "9600";
            DataBits = "7";
            StopBits = "1";
            Parity = "Even";
        }

        [Browsable(false)]
        public string Port { get => _ports.Text; set => _ports.Text = value; }

        [Browsable(false)]
        public string Baud { get => _baudRates.Text; set => _baudRates.Text = value; }

        [Browsable(false)]
        public string DataBits { get => _dataBits.Text; set => _dataBits.Text = value; }

        [Browsable(false)]
        public string StopBits { get => _stopBits.Text; set => _stopBits.Text = value; }

        [Browsable(false)]
        public string Parity { get => _parity.Text; set => _parity.Text = value; }

        [ReadOnly(true)]
        [DisplayName("Port")]
        public NameWithValue PortsList => _ports;

        [DisplayName("Baud")]
        public NameWithValue BaudRatesList => _baudRates;

        [DisplayName("Data Bits")]
        public NameWithValue DataBitsList => _dataBits;

        [DisplayName("Stop Bits")]
        public NameWithValue StopBitsList => _stopBits;

        [DisplayName("Parity")]
        public NameWithValue ParitiesList => _parity;

        [DisplayName("Remove New Line Characters")]
        public bool RemoveNewLineChrs { get; set; }

        [DisplayName("Enable Debug Logging")]
        public bool EnableDebugLogging { get; set; }
    }
}
