using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using Samba.Presentation.Common;
using Samba.Presentation.Services;
using Samba.Presentation.Services.Common;
using Samba.Services.Common.Device;
using SYRIVO.SambaModules.MettlerToledoVivaScale;
using Xunit;

// The tests share the host's event service, the console, the log and the scale.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MettlerToledoVivaScale.Tests
{
    /// <summary>
    /// Joins the module as the host does, and reads what it shows, logs and answers.
    /// </summary>
    internal static class Module
    {
        public static readonly string ScalePort = Environment.GetEnvironmentVariable("SCALE_PORT") ?? "/dev/ttyUSB0";

        /// <summary>
        /// The host's documents folder when it exists, else My Documents.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var sambaDocuments = Path.Combine(myDocuments, "SambaPOS5");
                return Directory.Exists(sambaDocuments) ? sambaDocuments : myDocuments;
            }
        }

        public static string LogFile => Path.Combine(LogFolder, "scale_log.txt");

        /// <summary>
        /// Settings that suit the scale stand-in's pseudo-terminal, with more properties added.
        /// </summary>
        public static string ScaleSettings(string more = "")
        {
            return $"{{\"Port\": \"{ScalePort}\", \"DataBits\": \"8\", \"Parity\": \"None\"{more}}}";
        }

        public static IDeviceFactory Factory(ApplicationState applicationState)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(VivaScaleFactory).Assembly));
            container.ComposeExportedValue<IApplicationState>(applicationState);
            container.ComposeExportedValue<IApplicationStateSetter>(applicationState);
            return container.GetExportedValues<IDeviceFactory>().Single();
        }

        /// <summary>
        /// Saves the settings as KEY.json (none when null) and makes the device for KEY.
        /// </summary>
        public static IDevice Device(string key, string settings, ApplicationState applicationState)
        {
            File.Delete(key + ".json");
            if (settings != null)
            {
                File.WriteAllText(key + ".json", settings);
            }

            return Factory(applicationState).GetGenerateDeviceFunction()(key);
        }

        /// <summary>
        /// Returns what the action writes to the console, where the host stand-in shows popups.
        /// </summary>
        public static string Shown(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        /// <summary>
        /// Returns what the module logs while the action runs.
        /// </summary>
        public static string Logged(Action action)
        {
            var length = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            action();
            var log = File.ReadAllBytes(LogFile);
            return System.Text.Encoding.UTF8.GetString(log, (int)length, log.Length - (int)length);
        }

        /// <summary>
        /// Puts a load on the scale stand-in's platter: the weight and, optionally, the status.
        /// </summary>
        public static void Load(string load)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("SCALE_LOAD"), load);
        }

        /// <summary>
        /// Publishes the host's event and returns the number pad's value when "Refresh Numerator"
        /// arrives, or null when it doesn't within the wait.
        /// </summary>
        public static string Weigh(ApplicationState applicationState, string topic = "ScaleDeviceData", double seconds = 5)
        {
            string value = null;
            var refreshed = new ManualResetEventSlim();
            Action<EventParameters<EventAggregator>> onEvent = e =>
            {
                if (e.Topic == "Refresh Numerator")
                {
                    value = applicationState.NumberpadValue;
                    refreshed.Set();
                }
            };
            var genericEvent = EventServiceFactory.EventService.GetEvent<GenericEvent<EventAggregator>>();
            genericEvent.Subscribe(onEvent);
            try
            {
                EventServiceFactory.EventService.PublishEvent(topic);
                refreshed.Wait(TimeSpan.FromSeconds(seconds));
            }
            finally
            {
                genericEvent.Unsubscribe(onEvent);
            }

            return value;
        }
    }
}
