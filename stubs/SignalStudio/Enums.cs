// Stand-in for the Signal Studio host framework: enumerations shared by the host and the instrument drivers.
namespace SignalStudio
{
    /// <summary>
    /// The trigger source of a signal analyzer capture.
    /// </summary>
    public enum SATriggerSource
    {
        Immediate,
        Free,
        Frame,
        External,
        ExternalRisingEdge,
        ExternalFallingEdge,
        ExternalFrontPanel,
        FrontPanel,
        ExternalTrig1,
        ExternalTrigIQPowerLevel,
        ExternalTrigPxiTrig1,
        ExternalTrigPxiTrig2,
        ExternalTrigPxiTrig3,
        ExternalTrigPxiTrig4,
        ExternalTrigPxiTrig5,
        ExternalTrigPxiTrig6,
        PXITrigger0,
        PXITrigger1,
        PXITrigger2,
        PXITrigger3,
        PXITrigger4,
        PXITrigger5,
        TriggerPort0,
        TriggerPort1,
        TriggerPort2,
        TriggerPort3,
        TriggerPort4,
        TriggerPort5,
        USBTrigger5,
    }

    public enum AutoManual
    {
        Auto,
        Manual,
    }

    /// <summary>
    /// How a signal generator without ALC finds its output power: continuously, or once on request.
    /// </summary>
    public enum PowerSearchMode
    {
        Auto,
        Once,
    }

    /// <summary>
    /// How a signal generator plays its waveform.
    /// </summary>
    public enum TriggerType
    {
        Continuous,
        Single,
    }

    public enum InstrumentModelNumber
    {
        M9381A,
    }

    /// <summary>
    /// The marker a generator routes to its synchronization output.
    /// </summary>
    public enum MarkerRouting
    {
        GlobalSyncBurstSlot,
    }
}
