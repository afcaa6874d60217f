// Stand-in for the IVI Foundation's shared components (Ivi.Driver.Interop): the interfaces every IVI-COM driver
// shares, and the simulated session state (identity, error queue) behind each simulated module.
using System;
using System.Collections.Generic;
using PxiSimulation;

namespace Ivi.Driver.Interop
{
    /// <summary>
    /// IIviDriver is empty in this stub. In IVI-COM it declares Initialize, Close, Initialized,
    /// Identity, Utility and DriverOperation.
    /// </summary>
    public interface IIviDriver
    {
    }

    public interface IIviDriverIdentity
    {
        string InstrumentManufacturer { get; }
        string InstrumentModel { get; }
        string InstrumentFirmwareRevision { get; }
    }

    public interface IIviDriverUtility
    {
        void ErrorQuery(ref int ErrorCode, ref string ErrorMessage);
        void Reset();
        void ResetWithDefaults();
    }
}

namespace PxiSimulation
{
    /// <summary>
    /// The session of a simulated module: which module was opened, its identity, and the errors it recorded.
    /// </summary>
    public class SimulatedSession : Ivi.Driver.Interop.IIviDriverIdentity, Ivi.Driver.Interop.IIviDriverUtility
    {
        private readonly Queue<KeyValuePair<int, string>> errors = new Queue<KeyValuePair<int, string>>();
        private readonly string[] models;

        /// <param name="models">The models the driver drives (prefixes).</param>
        public SimulatedSession(params string[] models)
        {
            this.models = models;
        }

        public SimulatedModule Module { get; private set; }
        public bool Initialized => Module != null;

        /// <summary>Raised by Reset and ResetWithDefaults so that the module restores its settings.</summary>
        public event Action Resetting;

        public void Initialize(string resourceName)
        {
            var module = SimulatedSystem.Open(resourceName, models);
            System.Threading.Thread.Sleep(module.InitializeTime);
            Module = module;
        }

        public void Close()
        {
            Module = null;
        }

        /// <summary>Throws as a driver does when a call needs an open session.</summary>
        public SimulatedModule Check()
        {
            if (Module == null)
                throw new System.Runtime.InteropServices.COMException("The driver session is not initialized.", unchecked((int)0x80040201));
            return Module;
        }

        public void AddError(int code, string message) => errors.Enqueue(new KeyValuePair<int, string>(code, message));

        public string InstrumentManufacturer => Check() == null ? null : "Keysight Technologies";
        public string InstrumentModel => Check().Model;
        public string InstrumentFirmwareRevision => Check()["firmware"];
        public string SerialNumber => Check()["serial"];
        public string Options => Check().Options;

        public void ErrorQuery(ref int ErrorCode, ref string ErrorMessage)
        {
            if (errors.Count == 0)
            {
                ErrorCode = 0;
                ErrorMessage = "No error.";
                return;
            }
            var error = errors.Dequeue();
            ErrorCode = error.Key;
            ErrorMessage = error.Value;
        }

        public void Reset() => Resetting?.Invoke();
        public void ResetWithDefaults() => Resetting?.Invoke();
    }
}
