// Stand-in for the POS host's device framework (the host program is not rebuilt): only the members
// that the module and the host's part call.
using System;
using System.IO;
using System.Text.Json;

namespace Samba.Services.Common.Device
{
    /// <summary>
    /// The kinds of device the host knows; the module makes only scales.
    /// </summary>
    public enum DeviceType
    {
        Scale
    }

    /// <summary>
    /// A device as the host sees it.
    /// </summary>
    public interface IDevice
    {
        string Key { get; }

        DeviceType DeviceType { get; }

        bool GetCanTest();

        bool InitializeDevice();

        void FinalizeDevice();
    }

    /// <summary>
    /// A device type that the host finds through MEF.
    /// </summary>
    public interface IDeviceFactory
    {
        string Name { get; }

        Func<string, IDevice> GetGenerateDeviceFunction();
    }

    /// <summary>
    /// Base of device factories; the host shows Name and makes devices for a key.
    /// </summary>
    public abstract class AbstractDeviceFactory : IDeviceFactory
    {
        public string Name => GetName();

        public abstract Func<string, IDevice> GetGenerateDeviceFunction();

        protected abstract string GetName();
    }

    /// <summary>
    /// Base of a device's saved settings.
    /// </summary>
    public abstract class AbstractSettings
    {
    }

    /// <summary>
    /// Base of devices: keeps name and key, loads the saved settings and runs the device's own
    /// initialize and finalize.
    /// </summary>
    public abstract class AbstractDevice : IDevice
    {
        protected AbstractDevice(string name, string key)
        {
            Name = name;
            Key = key;
        }

        public string Name { get; }

        public string Key { get; }

        public DeviceType DeviceType => GetDeviceType();

        /// <summary>
        /// Returns DoInitialize's result: false when the device can't be used.
        /// </summary>
        public bool InitializeDevice()
        {
            return DoInitialize();
        }

        public void FinalizeDevice()
        {
            DoFinalize();
        }

        public abstract bool GetCanTest();

        /// <summary>
        /// The saved settings are the file "KEY.json" in the current folder, property names as in
        /// the settings class; without that file the settings' defaults hold.
        /// </summary>
        protected T LoadSettings<T>() where T : AbstractSettings, new()
        {
            var fileName = Key + ".json";
            return File.Exists(fileName) ? JsonSerializer.Deserialize<T>(File.ReadAllText(fileName)) : new T();
        }

        protected abstract bool DoInitialize();

        protected abstract void DoFinalize();

        protected abstract DeviceType GetDeviceType();

        protected abstract AbstractSettings GetSettings();

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnValidateSettings()
        {
        }
    }
}
