#pragma warning disable 1591

namespace Keysight.KtM9420.Interop {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The interface for interacting with the modular receiver.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("DE288228-E708-4D93-B509-F0C72B0E03A2")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420Ex2 : Keysight.KtM9420.Interop.IKtM9420Ex, Keysight.KtM9420.Interop.IKtM9420, Ivi.Driver.Interop.IIviDriver {
        
        /// <summary>
        /// Retrieves the utility interface that returns current status of the instrument.
        /// </summary>
        Ivi.Driver.Interop.IIviDriverUtility Utility {
            // Native calls are bound by vtable slot position, not by name. In an IUnknown-based
            // ComImport interface, every method and accessor below takes the next slot after the
            // three IUnknown methods, in declaration order. Inserting, removing or reordering a
            // member, or swapping a get with its set, shifts every later slot and silently calls
            // the wrong native function. The base interfaces listed on this type add no slots
            // here, so anything callable through this pointer has to be declared in this body. The
            // Guid attribute is the IID sent to QueryInterface when an object is cast to this
            // type, and a mismatch makes the cast throw InvalidCastException. MarshalAs Interface
            // hands back a raw interface pointer rather than going through IDispatch.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Initializes the modular receiver.
        /// </summary>
        /// <param name="ResourceName">Specifies the instrument resource name</param>
        /// <param name="IdQuery">Tells if there is an Instrument ID Query to the device</param>
        /// <param name="Reset">Specifies whether to reset the device upon initialization</param>
        /// <param name="OptionString">Vendor Option String</param>
        void Initialize([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string ResourceName, [System.Runtime.InteropServices.InAttribute()] bool IdQuery, [System.Runtime.InteropServices.InAttribute()] bool Reset, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string OptionString);
        
        /// <summary>
        /// Returns whether the instrument is currently initialized or not.
        /// </summary>
        bool Initialized {
            // With no MarshalAs, a bool on a COM interface crosses as VARIANT_BOOL (true is -1,
            // false is 0), not as a 4-byte BOOL. The same holds for IdQuery and Reset in
            // Initialize above, so adding a MarshalAs to any of them changes the native contract.
            get;
        }
        
        /// <summary>
        /// Closes the I/O session and deallocates any resources used by the instrument driver.
        /// </summary>
        void Close();
        
        /// <summary>
        /// Applies the settings to the hardware. Not necessary if Settings.Apply is set to True.
        /// </summary>
        void Apply();
        
        /// <summary>
        /// Sets the modular receiver to wait for a trigger. Required for most trigger modes.
        /// This function does not block execution.
        /// </summary>
        void Arm();
        
        /// <summary>
        /// Blocks execution until the acquisition is complete or the timeout elapses, whichever comes first.
        /// </summary>
        /// <param name="Timeout">Specifies the amount of time in milliseconds to wait for completion.</param>
        bool WaitForData([System.Runtime.InteropServices.InAttribute()] int Timeout);
        
        /// <summary>
        /// Gets IQ acquisition interface. Use it to read IQ data.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420IQAcquisition IQAcquisition {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets power vs time acquisition interface. Use it to read power vs time
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420PowerAcquisition PowerAcquisition {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets FFT acquisition interface. Use it to read FFT data.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SpectrumAcquisition SpectrumAcquisition {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Specifies what acquisition type used in the fast receiver mode.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420AcquisitionModeEnum AcquisitionMode {
            // Enum values cross as their underlying integer, and the native side sees only the
            // number. Each member of the enum has to keep the value of its native constant.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Source interface
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420Source Source {
            // Keep this getter in its place even though Source3 also exists, because removing it
            // moves FFTAcquisition, Abort, Source3 and Receiver2 onto the wrong slots.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets FFT acquisition interface. Use it to read FFT data. This interface is obsolete. Use SpectrumAcquisition instead.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420FFTAcquisition FFTAcquisition {
            // Obsolete per its summary, but it still occupies a slot, so deleting it would
            // misroute Abort, Source3 and Receiver2.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Aborts the data acquisition process. This allows the take action in case data acquisition
        /// is taking too long, and to repeat data acquisition with other parameters.
        /// </summary>
        void Abort();
        
        /// <summary>
        /// Retrieves the source child interface, which enables setting source-related parameters.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420Source3 Source3 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// A second instance of the Receiver2 interface. Useful for incremental changes to settings
        /// in a receiver.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420Receiver2 Receiver2 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420FFTAcquisition.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("42D7FFC3-09A5-4A50-8912-8709D426CF47")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420FFTAcquisition {
        
        /// <summary>
        /// Configures acquisition.
        /// </summary>
        /// <param name="Length">Fast Fourier Transform length.</param>
        /// <param name="SampleRate">Sample frequency, in Hz.</param>
        /// <param name="Duration">Observation time, in seconds.</param>
        /// <param name="WindowShape">Window shape.</param>
        void Configure([System.Runtime.InteropServices.InAttribute()] Keysight.KtM9420.Interop.KtM9420FFTAcquisitionLengthEnum Length, [System.Runtime.InteropServices.InAttribute()] double SampleRate, [System.Runtime.InteropServices.InAttribute()] double Duration, [System.Runtime.InteropServices.InAttribute()] Keysight.KtM9420.Interop.KtM9420FFTWindowShapeEnum WindowShape);
        
        /// <summary>
        /// Retrieves FFT data.
        /// 
        /// Note that the driver does not check the format of the input array. The user is responsible
        /// for creating the array of the right size before calling this function. Use the Samples property to
        /// determine the size of the array.
        /// </summary>
        /// <param name="CaptureID">Capture result id</param>
        /// <param name="Data">Captured magnitude data</param>
        /// <param name="Overload">Data was clipped by the receiver</param>
        void ReadMagnitudeData([System.Runtime.InteropServices.InAttribute()] int CaptureID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double[] Data, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool Overload);
        
        /// <summary>
        /// Fast Fourier Transform length.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420FFTAcquisitionLengthEnum Length {
            // The Data argument of ReadMagnitudeData above is a ref array marked In and Out, so by
            // default it crosses as a SAFEARRAY of doubles in both directions. After the call, the
            // variable may refer to a different array instance than the one passed in, so read the
            // results from the variable and not from an alias taken before the call.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Window shape.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420FFTWindowShapeEnum WindowShape {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Returns the number of samples that will be returned by ReadMagnitudeData.
        /// </summary>
        int Samples {
            // Size the Data array from this value after the acquisition has been configured,
            // because the summary of ReadMagnitudeData leaves that sizing to the caller.
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420IQAcquisition.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0F439350-8238-4140-98AF-5F4EE49E4F62")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420IQAcquisition {
        
        /// <summary>
        /// Reads IQ data.
        /// 
        /// Note that the driver does not check the format of the input array. The user is
        /// responsible for creating the array of the right size before calling this function.
        /// Use the Samples property to determine the size of the array.
        /// </summary>
        /// <param name="CaptureID">Capture result id</param>
        /// <param name="StartSample">Start sample</param>
        /// <param name="Samples">Number of samples</param>
        /// <param name="Data">Captured IQ data</param>
        /// <param name="Overload">Data was clipped by the receiver</param>
        void ReadIQData([System.Runtime.InteropServices.InAttribute()] int CaptureID, [System.Runtime.InteropServices.InAttribute()] int StartSample, [System.Runtime.InteropServices.InAttribute()] int Samples, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double[] Data, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool Overload);
        
        /// <summary>
        /// Channel filter
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420IQAcquisitionChannelFilter ChannelFilter {
            // ReadIQData above follows the same ref SAFEARRAY rules as ReadMagnitudeData, so read
            // the results from the Data variable after the call.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Sample rate (Hz) to use for IQ capture.
        /// </summary>
        double SampleRate {
            // Valid bounds come from Limits.SampleRate, which is a method returning both ends
            // through ref arguments rather than a property.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Number of samples to capture
        /// </summary>
        int Samples {
            // This property is the capture length that the IQ data is sized by. The Samples
            // argument of ReadIQData is a separate per-call count that happens to share the name.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// IQ acquisition limits
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420IQAcquisitionLimits Limits {
            // The members of the limits interfaces are methods with two ref outputs, not
            // properties. C# requires both variables to be assigned before the call, and those
            // initial values are also passed in, since the parameters are marked In as well as
            // Out.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Measurements units
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420IQUnitsEnum Units {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420IQAcquisitionChannelFilter.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("C548DCE4-0799-4FA4-B92E-9364B36F98FC")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420IQAcquisitionChannelFilter {
        
        /// <summary>
        /// Analog front end bandwidth
        /// </summary>
        double Bandwidth {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Filter shape
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420ChannelFilterShapeEnum Shape {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420IQAcquisitionLimits.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("D43BC64F-EC25-4A1D-B4B5-23C9944BB678")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420IQAcquisitionLimits {
        
        /// <summary>
        /// Sample rate limits
        /// </summary>
        /// <param name="Minimum">Minimum value</param>
        /// <param name="Maximum">Maximum value</param>
        void SampleRate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Minimum, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Maximum);
        
        /// <summary>
        /// Sample count limits
        /// </summary>
        /// <param name="Minimum">Minimum value</param>
        /// <param name="Maximum">Maximum value</param>
        void Samples([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref int Minimum, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref int Maximum);
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420PowerAcquisitionLimits.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("AD9BE2A6-FD99-47D6-9670-C694D384220E")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420PowerAcquisitionLimits {
        
        /// <summary>
        /// Bandwidth limits
        /// </summary>
        /// <param name="Minimum">Minimum value</param>
        /// <param name="Maximum">Maximum value</param>
        void Bandwidth([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Minimum, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Maximum);
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420Receiver2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("06B3D95E-44C5-4750-A183-6640BE05AE6F")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420Receiver2 : Keysight.KtM9420.Interop.IKtM9420Receiver {
        
        /// <summary>
        /// If true, the source restarts its playback after every arm call.
        /// If false, the source does not restart its playback after every arm call, only on
        /// the first arm call after receiver initialization. Run the fast receiver with this
        /// option set to true if you are attempting to acquire a modulated signal from the
        /// RF Source Module.
        /// </summary>
        bool RestartSourcePlayOnArm {
            // This interface inherits IKtM9420Receiver, but only the members declared here occupy
            // its slots, and base members are reached through a cast that queries for the base
            // IID.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Returns the interface for the RF parameters of the DUT signal input.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420ReceiverRF2 RF2 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Returns the interface for configuring triggers.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420ReceiverTriggers2 Triggers2 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420ReceiverRF2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("1E9D29EE-C033-491E-836E-4BCD9C84CE0C")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420ReceiverRF2 : Keysight.KtM9420.Interop.IKtM9420ReceiverRF {
        
        /// <summary>
        /// The center frequency of the received signal. Set this value to match the RF frequency.
        /// </summary>
        double Frequency {
            // Check values against Limits.Frequency and Limits.Power. Per the summary of Apply on
            // the driver interface, settings reach the hardware on Apply unless automatic apply is
            // on.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// The average power in the DUT signal.
        /// </summary>
        double Power {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Min/Max values for frequency and power.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420ReceiverRFLimits Limits {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Sets the input port of the Vector Signal Analyzer. VXI 1, VXI 2, or VXT ports.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420PortEnum InputPort {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Obsolete. Use IntermediateFrequency interface instead.
        /// </summary>
        double PeakerToAverage {
            // Obsolete, yet it must stay declared here, or IFFilterAutoSetting and
            // IFFilterBandwidth would bind to the wrong slots.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures auto setting of the IF filter bandwidth
        /// </summary>
        bool IFFilterAutoSetting {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the IF filter bandwidth of the receiver
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420IFFilterBandwidthEnum IFFilterBandwidth {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420ReceiverRFLimits.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0EF6A5B7-44E5-4032-9697-87B54A2B55DA")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420ReceiverRFLimits {
        
        /// <summary>
        /// Input signal frequency limits.
        /// </summary>
        /// <param name="Min">Minimum value.</param>
        /// <param name="Max">Maximum value.</param>
        void Frequency([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Min, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Max);
        
        /// <summary>
        /// Input signal average power limits.
        /// </summary>
        /// <param name="Min">Minimum value.</param>
        /// <param name="Max">Maximum value.</param>
        void Power([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Min, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Max);
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420ReceiverTriggers2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("B0A69854-FFA9-40D8-86BC-2A224561B76C")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420ReceiverTriggers2 : Keysight.KtM9420.Interop.IKtM9420ReceiverTriggers {
        
        /// <summary>
        /// Settings related to the acquisition trigger of the receiver.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420ReceiverTriggersAcquisitionTrigger AcquisitionTrigger {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Settings related to the external trigger of the receiver.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420ReceiverTriggersExternalTrigger2 ExternalTrigger2 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420ReceiverTriggersAcquisitionTrigger.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("93B659DF-A7EC-4341-B236-2FC47421BF03")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420ReceiverTriggersAcquisitionTrigger {
        
        /// <summary>
        /// The approximate time between detection of an acquisition trigger and beginning of data
        /// collection inside of the acquisition engine.
        /// </summary>
        double Delay {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Acquisition trigger mode. You can choose external trigger or tune-and-listen.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420AcquisitionTriggerModeEnum Mode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// The maximum time, in seconds, to wait for arrival of the acquisition trigger.
        /// </summary>
        int Timeout {
            // This timeout is an int in seconds, so one second is the finest step. WaitForData
            // takes milliseconds, so a value of 2 here corresponds to 2000 there.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// What to do when a timeout occurs and the acquisition trigger is not found.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerTimeoutModeEnum TimeoutMode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420ReceiverTriggersExternalTrigger2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0C47DD2D-20A6-4CA4-B501-E0EB0917EEAB")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420ReceiverTriggersExternalTrigger2 : Keysight.KtM9420.Interop.IKtM9420ReceiverTriggersExternalTrigger {
        
        /// <summary>
        /// Enables or disables triggering on an external signal.
        /// </summary>
        bool Enabled {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the trigger level (in volts) of the selected physical external trigger line.
        /// </summary>
        double Level {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the trigger polarity (if more than one is supported on this device).
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerPolarityEnum Slope {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the hardware trigger line to use for the trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerEnum Source {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the input impedance of the PFI 5 external trigger input of VXT modules. G and S environment share a single 50 Ohm input.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerTerminationEnum Termination {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the external trigger mode. Either edge-detection is used or the input signal is treated as a gated signal.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerModeEnum Mode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420Source.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("B71E5AE0-6127-47C0-A307-D9E3661024B1")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420Source {
        
        /// <summary>
        /// Gets RF output interface.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceRF RF {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets trigger configuration interface.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceTigger Tigger {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Gets modulation configuration interface.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceModulation Modulation {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceModulation3.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("8192C4D6-7B43-407D-A256-B870A2F343B0")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceModulation3 : Keysight.KtM9420.Interop.IKtM9420SourceModulation2, Keysight.KtM9420.Interop.IKtM9420SourceModulation {
        
        /// <summary>
        /// VSG Center frequency in baseband operation mode. VXT module only.
        /// </summary>
        double BasebandFrequency {
            // Source.Modulation returns IKtM9420SourceModulation, so reaching these members needs
            // a cast to this interface, which queries for this interface's own IID. Although two
            // base interfaces are listed, only the members declared below form this vtable, in
            // this order.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// VSG output power in Baseband operation mode. VXT module only.
        /// </summary>
        double BasebandPower {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Requests that the source module to send its contents to the receiver module.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string CatalogContents();
        
        /// <summary>
        /// Plays selected arb waveform. This functionality is disabled if modulation is enabled.
        /// </summary>
        /// <param name="Reference">Specifies reference to segment or sequence to be played. Use catalog reference only</param>
        /// <param name="StartEvent">Specifies arb playback start event.</param>
        void PlayArb([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Reference, [System.Runtime.InteropServices.InAttribute()] Keysight.KtM9420.Interop.KtM9420StartEventEnum StartEvent);
        
        /// <summary>
        /// Stops playback of modulation or arb waveform. Same functionality as Modulation.Enabled = False.
        /// </summary>
        void Stop();
        
        /// <summary>
        /// Applies delay in IQ samples to the modulation of selected source. The range is from -4096 to +4096,
        /// or -10 usec. to +10 usec., whichever is smaller.
        /// The difference from trigger delay settings is that delay always applied, i.e.
        /// the source does not wait for trigger signal.
        /// </summary>
        double BasebandDelay {
            // The summary's limit is whichever bound is smaller. At an IQ rate of 200 MHz, 10 µs
            // is 2000 samples, so the range is ±2000. At 500 MHz, 10 µs would be 5000 samples, so
            // the ±4096 bound applies instead. The two bounds meet at 409.6 MHz.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// When true, modulation waveform playback starts according to 10 MHz clock signal, otherwise it starts immediately.
        /// </summary>
        bool StartPlaybackOn10MHzClock {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// IQ baseband settings.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceModulation3IQ IQ {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// These last two members carry no XML doc, and warning 1591 is turned off for this file,
        /// so the build does not report it. Any new member belongs after Enabled, never between
        /// existing ones.
        /// </summary>
        double BaseBandGainBalance {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        /// <summary>
        /// Per the summaries above, setting this to false does the same as Stop, and PlayArb is
        /// unavailable while modulation is enabled.
        /// </summary>
        bool Enabled {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceRF.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("692050BA-A9C5-41D9-ABE2-78C1514375A2")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceRF {
        
        /// <summary>
        /// Selects a VSG output frequency within the instruments range.
        /// </summary>
        double Frequency {
            // Check the frequency against Limits.Frequency, and check Level against Limits.Level.
            // Both are ref-output methods.
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Selects the amplitude for the VSG output. Use a range of values specified by the Limits property.
        /// </summary>
        double Level {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Min/Max values for frequency and power.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceRFLimits Limits {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Configures the VSGs output port to VXI 1, VXI2, or VXT.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420PortEnum OutputPort {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }

        bool OutputEnable {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceRFLimits.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("D66ED34F-A1D4-4966-9BBA-825E17D8DA24")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceRFLimits {
        
        /// <summary>
        /// Output frequency limits.
        /// </summary>
        /// <param name="Min">Minimum value.</param>
        /// <param name="Max">Maximum value.</param>
        void Frequency([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Min, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Max);
        
        /// <summary>
        /// Output power limits.
        /// </summary>
        /// <param name="Min">Minimum value.</param>
        /// <param name="Max">Maximum value.</param>
        void Level([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Min, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Max);
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceTigger.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("62FB29CD-4B36-41A1-9D4F-C4045CF8E014")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceTigger {
        
        /// <summary>
        /// Configures the behavior of synchronization output triggers.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceTiggerSynchronizationOutputTrigger SynchronizationOutputTrigger {
            // These three getters return three distinct interfaces, each with its own IID and none
            // inheriting from another. The second and third variants have no PulseWidth, so their
            // Type and Mode sit one slot earlier than in the first. Members cannot be copied
            // between these interfaces, and one cannot be cast to another.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Configures the behavior of synchronization output triggers.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceTiggerSynchronizationOutputTrigger2 SynchronizationOutputTrigger2 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Configures the behavior of synchronization output triggers.
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SourceTiggerSynchronizationOutputTrigger3 SynchronizationOutputTrigger3 {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceTiggerSynchronizationOutputTrigger.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("4EB235B2-32E5-44CF-83C3-C0B1E1055EE3")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceTiggerSynchronizationOutputTrigger {
        
        /// <summary>
        /// Marker output style. Galaxy generation only.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420MarkerEnum DataMarker {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Specifies which line to use for the output external synchronization trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerEnum Destination {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Enables or disables the external synchronization output trigger.
        /// </summary>
        bool Enable {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the polarity of the synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerPolarityEnum Polarity {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the duration of the synchronization output trigger pulse.
        /// </summary>
        double PulseWidth {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the type of data to be used to generate this synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420SourceSynchronizationTriggerTypeEnum Type {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Selects the external trigger output mode.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerModeEnum Mode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceTiggerSynchronizationOutputTrigger2.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("FEA9D9B9-F66E-42E8-9D94-7259ECC4C26D")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceTiggerSynchronizationOutputTrigger2 {
        
        /// <summary>
        /// Marker output style. Galaxy generation only.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420MarkerEnum DataMarker {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Specifies which line to use for the output external synchronization trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerEnum Destination {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Enables or disables the external synchronization output trigger.
        /// </summary>
        bool Enable {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the polarity of the synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerPolarityEnum Polarity {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the type of data to be used to generate this synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420SourceSynchronizationTriggerTypeEnum Type {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Selects the external trigger output mode.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerModeEnum Mode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SourceTiggerSynchronizationOutputTrigger3.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("E65B2AAF-5D2C-4324-BE0F-AB9A022BE3E6")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SourceTiggerSynchronizationOutputTrigger3 {
        
        /// <summary>
        /// Marker output style. Galaxy generation only.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420MarkerEnum DataMarker {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Specifies which line to use for the output external synchronization trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerEnum Destination {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Enables or disables the external synchronization output trigger.
        /// </summary>
        bool Enable {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the polarity of the synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerPolarityEnum Polarity {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Configures the type of data to be used to generate this synchronization output trigger.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420SourceSynchronizationTriggerTypeEnum Type {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Selects the external trigger output mode.
        /// </summary>
        Keysight.KtM9420.Interop.KtM9420TriggerModeEnum Mode {
            get;
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SpectrumAcquisition.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("AE44ACBF-3694-4033-BE7F-1D6F59BDD176")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SpectrumAcquisition {
        
        /// <summary>
        /// Spectrum acquisition limits
        /// </summary>
        Keysight.KtM9420.Interop.IKtM9420SpectrumAcquisitionLimits Limits {
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420SpectrumAcquisitionLimits.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("92EDE26D-8184-449C-AE4F-383B6A7B6CF6")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420SpectrumAcquisitionLimits {
        
        /// <summary>
        /// Span limits.
        /// </summary>
        /// <param name="Minimum">Minimum value.</param>
        /// <param name="Maximum">Maximum value.</param>
        void Span([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Minimum, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref double Maximum);
    }
    
    /// <summary>
    /// Interface for interacting with IKtM9420System.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("41798245-B5BC-4D5B-958C-367F138D23AE")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IKtM9420System {
        
        /// <summary>
        /// Returns the serial number of the currently opened module.
        /// </summary>
        string SerialNumber {
            // A BSTR return is copied into a managed string, and the marshaler then frees the
            // native BSTR. The native side therefore has to hand out a fresh allocation on every
            // call. CatalogContents follows the same rule.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
}
#pragma warning restore 1591
