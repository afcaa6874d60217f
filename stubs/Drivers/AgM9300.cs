// Stand-in for the Keysight M9300A PXIe frequency reference IVI-COM driver (Agilent.AgM9300.Interop) and a simulated M9300A module.
using System.Runtime.InteropServices;
using PxiSimulation;

namespace Agilent.AgM9300.Interop
{
    #region Coclass and interfaces

    /// <summary>
    /// The driver's creatable class: <c>new AgM9300()</c> creates a simulated reference module.
    /// </summary>
    [ComImport, Guid("3CE4E1E8-FF18-4450-ACAB-49A82579501C"), CoClass(typeof(AgM9300Class))]
    public interface AgM9300 : IAgM9300
    {
    }

    public interface IAgM9300
    {
        void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString);
        bool Initialized { get; }
        void Apply();
        IAgM9300ReferenceBase ReferenceBase { get; }
        IAgM9300ReferenceBase3 ReferenceBase3 { get; }
    }

    /// <summary>The module's reference outputs.</summary>
    public interface IAgM9300ReferenceBase
    {
        bool Out1Enabled { get; set; }
        bool Out2Enabled { get; set; }
        bool Out3Enabled { get; set; }
        bool Out4Enabled { get; set; }
        bool Out5Enabled { get; set; }
        bool BPOutEnabled { get; set; }
        bool Ref10MHzOutEnabled { get; set; }
        bool BackPlaneReferenceEnabled { get; set; }
    }

    /// <summary>The reference the module locks to.</summary>
    public interface IAgM9300ReferenceBase3
    {
        bool ExternalReferenceEnabled { get; set; }
        double ExternalReferenceFrequency { get; set; }
        bool Locked { get; }
    }

    #endregion

    #region Simulated module

    /// <summary>
    /// The simulated M9300A: keeps its output and reference settings; it is locked once its reference settings are applied.
    /// </summary>
    public class AgM9300Class : AgM9300, IAgM9300ReferenceBase, IAgM9300ReferenceBase3
    {
        private readonly SimulatedSession session = new SimulatedSession("M9300");
        private bool externalReferenceEnabled;
        private double externalReferenceFrequency = 10e6;

        public AgM9300Class()
        {
            session.Resetting += Restore;
        }

        /// <summary>Power-on settings: outputs off, internal reference, locked.</summary>
        private void Restore()
        {
            Out1Enabled = Out2Enabled = Out3Enabled = Out4Enabled = Out5Enabled = false;
            BPOutEnabled = Ref10MHzOutEnabled = BackPlaneReferenceEnabled = false;
            externalReferenceEnabled = false;
            externalReferenceFrequency = 10e6;
            Locked = true;
        }

        public void Initialize(string ResourceName, bool IdQuery, bool Reset, string OptionString)
        {
            session.Initialize(ResourceName);
            Locked = true;
            if (Reset)
                Restore();
        }

        public bool Initialized => session.Initialized;

        public void Apply()
        {
            session.Check();
            Locked = true;
        }

        public IAgM9300ReferenceBase ReferenceBase => this;

        public IAgM9300ReferenceBase3 ReferenceBase3 => this;

        #region Outputs

        public bool Out1Enabled { get; set; }
        public bool Out2Enabled { get; set; }
        public bool Out3Enabled { get; set; }
        public bool Out4Enabled { get; set; }
        public bool Out5Enabled { get; set; }
        public bool BPOutEnabled { get; set; }
        public bool Ref10MHzOutEnabled { get; set; }
        public bool BackPlaneReferenceEnabled { get; set; }

        #endregion

        #region Reference

        /// <summary>A changed reference setting unlocks the module until it is applied.</summary>
        public bool ExternalReferenceEnabled
        {
            get => externalReferenceEnabled;
            set
            {
                externalReferenceEnabled = value;
                Locked = false;
            }
        }

        public double ExternalReferenceFrequency
        {
            get => externalReferenceFrequency;
            set
            {
                externalReferenceFrequency = value;
                Locked = false;
            }
        }

        public bool Locked { get; private set; }

        #endregion
    }

    #endregion
}
