/*
 * Declares the COM interop surface for two driver families built on IVI.NET. In the first
 * namespace, the root interface IAgM9391Ex2 extends IIviDriver and hands out sub-interfaces for
 * modules, RF, triggers, system information and IQ, power, spectrum and FFT acquisition. In the
 * second namespace, the file holds only integer enums. A caller walks properties from the root
 * object down to a leaf interface, then reads or sets a value there, and each call goes straight
 * through that interface's COM vtable. Every interface here is IUnknown-based, so the order in
 * which members are declared is the slot order the native object must match.
 */
using System;
using System.Runtime.InteropServices;
using Ivi.Driver.Interop;

namespace Agilent.AgM9391.Interop {
    /// <summary>
    /// The Guid ties this managed enum to its type-library counterpart. The explicit values are the
    /// integers sent across COM, so renumbering them changes what the driver receives.
    /// </summary>
    [Guid("25600EF7-AF00-458C-B297-BAD0F3593DD7")]
    public enum AgM9391TriggerTimeoutModeEnum {
        AgM9391TriggerTimeoutModeWaitInfinite = 0,
        AgM9391TriggerTimeoutModeTimeoutAbort = 1,
        /// <summary>
        /// This enum is the type of IAgM9391TriggersAcquisitionTrigger.TimeoutMode below, so a
        /// value outside 0 to 2 reaches the driver unchecked.
        /// </summary>
        AgM9391TriggerTimeoutModeAutoTriggerOnTimeout = 2,
    }
    
    // Define extended interface (inheriting standard interfaces from IVI.NET)
    // The InterfaceType(ComInterfaceType)=1 removes many of the standard
    // IUnkown, IDispatch, and IDispatchEx functions. This allows the declared 
    // interface hierarchy to be injected onto the object.
    [ComImport, 
     Guid("6B0B8B9F-3ECB-4CCE-B493-66EC115EF2DE"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391Ex2 : IAgM9391Ex, IAgM9391, Ivi.Driver.Interop.IIviDriver {
        /// <summary>
        /// Redeclared with new because an IUnknown-based interface's vtable holds only the members
        /// it declares itself. Inherited members get no slots here, so each base member reached
        /// through IAgM9391Ex2 must be listed again, in the native slot order.
        /// </summary>
        new Ivi.Driver.Interop.IIviDriverIdentity Identity
        {
            // Marshals the returned pointer as a COM interface, which the runtime wraps in a
            // callable wrapper typed as the declared interface.
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        new Ivi.Driver.Interop.IIviDriverUtility Utility
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// ResourceName and OptionString cross as BSTRs. The two bools use the default COM
        /// interface marshalling for bool, which is VARIANT_BOOL.
        /// </summary>
        void Initialize(
            [In, MarshalAs(UnmanagedType.BStr)] string ResourceName,
            [In] bool IdQuery,
            [In] bool Reset,
            [In, MarshalAs(UnmanagedType.BStr), Optional] string OptionString);

        /// <summary>
        /// Read-only, with no setter slot, so only the driver changes this state.
        /// </summary>
        bool Initialized
        {
            get;
        }

        /// <summary>
        /// Close, Apply, Abort and Arm take no arguments and return nothing, so a failure can
        /// surface only as an HRESULT, which the runtime turns into an exception.
        /// </summary>
        void Close();

        void Apply();

        void Abort();

        void Arm();

        /// <summary>
        /// Timeout is passed as a 32-bit integer, and the bool result is whatever the driver
        /// returns for the wait.
        /// </summary>
        bool WaitForData([In] Int32 Timeout);

        /// <summary>
        /// Like the other parameterless calls, this one takes effect entirely inside the driver
        /// object.
        /// </summary>
        void RestoreDefaultProperties();

        /// <summary>
        /// As with Identity and Utility, the new redeclaration gives this getter a slot in
        /// IAgM9391Ex2's own vtable.
        /// </summary>
        new IAgM9391System System
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        new IAgM9391Modules Modules
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        new IAgM9391RF RF
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The getter and setter are two separate vtable slots, in that order. [param: In] marks
        /// the setter's value as input only.
        /// </summary>
        new AgM9391AcquisitionModeEnum AcquisitionMode
        {
            get;
            [param: In]
            set;
        }

        new IAgM9391IQAcquisition IQAcquisition
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        new IAgM9391PowerAcquisition PowerAcquisition
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        new IAgM9391SpectrumAcquisition SpectrumAcquisition
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Fully qualified, which resolves to the IAgM9391Triggers interface declared later in this
        /// namespace.
        /// </summary>
        new Agilent.AgM9391.Interop.IAgM9391Triggers Triggers
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Another get/set pair whose enum value is passed to the driver as its raw integer.
        /// </summary>
        new AgM9391MemoryModeEnum MemoryMode
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Typed as IAgM9391ExFFTAcquisition, declared near the end of this namespace. It adds
        /// Configure and ReadMagnitudeData to the acquisition modes above.
        /// </summary>
        new IAgM9391ExFFTAcquisition FFTAcquisition
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Returns the interface whose only member is InitializeSynchronizationClocks.
        /// </summary>
        new IAgM9391ExMultiChannelSync MultiChannelSync
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
        
    /// <summary>
    /// Groups two module-level sub-interfaces. Each getter returns a new wrapper over the driver's
    /// child object.
    /// </summary>
    [ComImport, 
     Guid("4FDC7DB5-F232-429F-B381-516FFEBCA6D1"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391Modules {
        IAgM9391ModulesReference Reference
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        IAgM9391ModulesDownconverter Downconverter
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, 
     Guid("C4644EED-4705-4FA7-805A-B1A6647E43E8"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391ModulesReference {
        /// <summary>
        /// Read-only status flag, so no setter slot follows the getter.
        /// </summary>
        Boolean Locked
        {
            get;
        }

        /// <summary>
        /// The external and backplane reference settings are independent get/set pairs, and nothing
        /// in this interface ties one to another.
        /// </summary>
        Boolean ExternalReferenceEnabled
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// A double, with no limits method for it in this interface.
        /// </summary>
        Double ExternalReferenceFrequency
        {
            get;
            [param: In]
            set;
        }

        Boolean BackPlaneReferenceEnabled
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("FDE917CC-F77E-40B3-AAA4-48485C8F96A9"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391ModulesDownconverter {
        /// <summary>
        /// Uses the same enum type that IAgM9391RFLimits.Power takes as its PreampMode argument, so
        /// the power range should be queried for the mode set here.
        /// </summary>
        AgM9391PreamplifierModesEnum PreamplifierMode
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("DC4240C7-1EA5-4F6F-BD77-C3BC10BF0C7B"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391RF {
        /// <summary>
        /// Allowed ranges for the settings below, queried through ref-parameter methods rather than
        /// properties.
        /// </summary>
        Agilent.AgM9391.Interop.IAgM9391RFLimits Limits
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The valid range for this value comes from Limits.Frequency, and that range depends on
        /// the Conversion argument passed in.
        /// </summary>
        Double Frequency
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Conversion is also an input to Limits.Frequency, so changing it can change which
        /// Frequency values are in range.
        /// </summary>
        Agilent.AgM9391.Interop.AgM9391ConversionEnum Conversion
        {
            get;
            [param: In]
            set;
        }

        Double Power
        {
            get;
            [param: In]
            set;
        }

        Double PeakToAverage
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Its range comes from Limits.IFBandwidth, which takes no selector argument.
        /// </summary>
        Double IFBandwidth
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("FAD25FA6-49D4-4DCC-BAAE-0553A96D2569"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391Triggers {
        /// <summary>
        /// AcquisitionTrigger holds the mode, delay and timeout settings, while ExternalTrigger
        /// holds the level, termination, slope and source settings.
        /// </summary>
        IAgM9391TriggersAcquisitionTrigger AcquisitionTrigger
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        IAgM9391TriggersExternalTrigger ExternalTrigger
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, 
     Guid("43CF3686-3013-4833-BEB0-DFCA85DD46B7"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391TriggersAcquisitionTrigger {
        /// <summary>
        /// Chooses the trigger mode, and the timeout fields below sit alongside it.
        /// </summary>
        Agilent.AgM9391.Interop.AgM9391AcquisitionTriggerModeEnum Mode
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// A double, with no limits method for it in this file.
        /// </summary>
        Double Delay
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Typed with the enum declared at the top of this namespace.
        /// </summary>
        Agilent.AgM9391.Interop.AgM9391TriggerTimeoutModeEnum TimeoutMode
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// A 32-bit integer, separate from TimeoutMode, so both are set independently.
        /// </summary>
        Int32 Timeout
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("2214A2E4-3896-4D7E-B843-5BA10AB88C67"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391TriggersExternalTrigger {
        Double Level
        {
            get;
            [param: In]
            set;
        }

        Agilent.AgM9391.Interop.AgM9391TriggerTerminationEnum Termination
        {
            get;
            [param: In]
            set;
        }

        Agilent.AgM9391.Interop.AgM9391TriggerSlopeEnum Slope
        {
            get;
            [param: In]
            set;
        }

        Agilent.AgM9391.Interop.AgM9391TriggerEnum Source
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("83555B65-AE9F-47C2-819F-D5A2930A43E9"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391PowerAcquisitionLimits {
        /// <summary>
        /// Each limits method writes both ref doubles. C# requires the caller to assign them first,
        /// but the incoming values are only placeholders that the driver overwrites.
        /// </summary>
        void Bandwidth(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);

        void OffsetFrequency(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);

        /// <summary>
        /// Duration has a limits method here but no matching property on IAgM9391PowerAcquisition.
        /// </summary>
        void Duration(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);
    }

    [ComImport, 
     Guid("E94EC7E4-EF5C-4824-B6FF-37904767B4E9"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391PowerAcquisition {
        /// <summary>
        /// CaptureID selects which capture to read. The measured value comes back through Power in
        /// the requested Units, and the Overload flag is returned alongside it.
        /// </summary>
        void ReadPower(
            [In] Int32 CaptureID,
            [In] AgM9391PowerUnitsEnum Units,
            [In, Out] ref Double Power,
            [In, Out] ref Boolean Overload);

        Double Bandwidth
        {
            get;
            [param: In]
            set;
        }

        Double OffsetFrequency
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Range queries for Bandwidth, OffsetFrequency and Duration.
        /// </summary>
        Agilent.AgM9391.Interop.IAgM9391PowerAcquisitionLimits Limits
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, 
     Guid("7766A701-3F5B-4365-AA3A-6B3B1C36F8BF"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391RFLimits {
        /// <summary>
        /// The frequency range is per conversion mode. For example, passing a different
        /// AgM9391ConversionEnum can return a different Minimum and Maximum pair.
        /// </summary>
        void Frequency(
            [In] AgM9391ConversionEnum Conversion,
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);

        /// <summary>
        /// The power range is per preamplifier mode, which pairs with
        /// IAgM9391ModulesDownconverter.PreamplifierMode.
        /// </summary>
        void Power(
            [In] AgM9391PreamplifierModesEnum PreampMode,
            [In, Out] ref Double Mininum,
            [In, Out] ref Double Maximum);

        void IFBandwidth(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);
    }

    [ComImport, 
     Guid("0CED4568-9839-4E44-9BE3-2C4A435FC478"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391SpectrumAcquisitionLimits {
        /// <summary>
        /// Span is the only range query this interface exposes.
        /// </summary>
        void Span(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);
    }

    [ComImport, 
     Guid("FF9B76D9-85CA-4975-A9C3-CF9212A975FD"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391SpectrumAcquisition {
        /// <summary>
        /// This interface exposes nothing but the limits object.
        /// </summary>
        Agilent.AgM9391.Interop.IAgM9391SpectrumAcquisitionLimits Limits
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, 
     Guid("E7B3C451-8155-425D-96D9-B1F0805F770E"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391IQAcquisition {
        /// <summary>
        /// StartSample and Samples choose the span of the capture to read. Data is a by-reference
        /// SAFEARRAY of doubles, so the marshaller builds the returned managed array, and the
        /// caller should read the variable after the call rather than an earlier reference to the
        /// array.
        /// </summary>
        void ReadIQData(
            [In] Int32 CaptureID,
            [In] AgM9391IQUnitsEnum Units,
            [In] Int32 StartSample,
            [In] Int32 Samples,
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref Double[] Data,
            [In, Out] ref Boolean Overload);

        /// <summary>
        /// Limits.Samples takes this same enum, so the maximum sample count is queried per sample
        /// size.
        /// </summary>
        AgM9391SampleSizeEnum SampleSize
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Set this within the maximum that Limits.Samples reports for the current SampleSize.
        /// </summary>
        Int32 Samples
        {
            get;
            [param: In]
            set;
        }

        Double SampleRate
        {
            get;
            [param: In]
            set;
        }

        Agilent.AgM9391.Interop.IAgM9391IQAcquisitionChannelFilter ChannelFilter
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        Agilent.AgM9391.Interop.IAgM9391IQAcquisitionLimits Limits
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport, 
     Guid("66E8FE99-12EF-4BE9-9523-9B34264AD45E"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391IQAcquisitionLimits {
        /// <summary>
        /// SampleRate and OffsetFrequency return minimum and maximum pairs, while Samples returns
        /// only a maximum.
        /// </summary>
        void SampleRate(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);

        /// <summary>
        /// Only an upper bound comes back, and it is queried for the given Size.
        /// </summary>
        void Samples(
            [In] AgM9391SampleSizeEnum Size,
            [In, Out] ref Int32 Maximum);

        void OffsetFrequency(
            [In, Out] ref Double Minimum,
            [In, Out] ref Double Maximum);
    }

    [ComImport, 
     Guid("23520660-E84A-4A4E-8A69-6C2807FB2785"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391IQAcquisitionChannelFilter {
        /// <summary>
        /// The channel filter has two settings, a double bandwidth and an enum shape.
        /// </summary>
        Double Bandwidth
        {
            get;
            [param: In]
            set;
        }

        AgM9391ChannelFilterShapeEnum Shape
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("1FD9BB27-5F7D-4607-AABD-4F22B087077B"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391SystemLicensing {
        /// <summary>
        /// Returned as a BSTR that the marshaller converts to a managed string.
        /// </summary>
        string InstalledLicenses
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    [ComImport, 
     Guid("56A4032B-BCC7-4178-94F9-BC32DD4BEB42"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391System {
        /// <summary>
        /// Both string properties are read-only BSTR getters.
        /// </summary>
        string SerialNumber
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        IAgM9391SystemLicensing Licensing
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        string Options
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    [ComImport, 
     Guid("C75675BF-7956-4113-B6C1-9306EE766AE3"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391ExFFTAcquisition {
        /// <summary>
        /// Sets five parameters in one call. Length, AveragingCount and WindowShape also have their
        /// own properties, while SampleRate and OffsetFrequency are set only here in this
        /// interface.
        /// </summary>
        void Configure(
            [In] AgM9391FFTAcquisitionLengthEnum Length,
            [In] Double SampleRate,
            [In] Int32 AveragingCount,
            [In] AgM9391FFTWindowShapeEnum WindowShape,
            [In] Double OffsetFrequency);

        /// <summary>
        /// Same by-reference SAFEARRAY pattern as ReadIQData, but the whole result is returned,
        /// with no start or count arguments.
        /// </summary>
        void ReadMagnitudeData(
            [In] Int32 CaptureID,
            [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)] ref Double[] Data,
            [In, Out] ref Boolean Overload);

        Int32 AveragingCount
        {
            get;
            [param: In]
            set;
        }

        AgM9391FFTAcquisitionLengthEnum Length
        {
            get;
            [param: In]
            set;
        }

        /// <summary>
        /// Read-only. Unlike the settable properties around it, this value is reported by the
        /// driver.
        /// </summary>
        Int32 Samples
        {
            get;
        }

        AgM9391FFTWindowShapeEnum WindowShape
        {
            get;
            [param: In]
            set;
        }
    }

    [ComImport, 
     Guid("C59459B6-C11F-42E4-BB28-8F0C6E585A9B"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgM9391ExMultiChannelSync
    {
        /// <summary>
        /// This interface's single member, taking no arguments.
        /// </summary>
        void InitializeSynchronizationClocks();
    }
}
namespace Agilent.AgM9393.Interop {
    // Enums
    [Guid("0D7A3136-62EE-4D2F-BF87-33BB6B7A78D3")]
    public enum AgM9393AcquisitionModeEnum {
        /// <summary>
        /// Five acquisition modes with consecutive values from 0 to 4.
        /// </summary>
        AgM9393AcquisitionModeIQ = 0,
        AgM9393AcquisitionModeSpectrum = 1,
        AgM9393AcquisitionModePower = 2,
        AgM9393AcquisitionModeFFT = 3,
        AgM9393AcquisitionModeSteppedSpectrum = 4,
    }

    [Guid("F12A58FA-64A9-4602-B489-7CB3E272148E")]
    public enum AgM9393AcquisitionTriggerModeEnum {
        AgM9393AcquisitionTriggerModeImmediate = 0,
        AgM9393AcquisitionTriggerModeExternal = 1,
        AgM9393AcquisitionTriggerModeMagnitude = 2,
        AgM9393AcquisitionTriggerModeWidebandMagnitude = 3,
        AgM9393AcquisitionTriggerModeSoftware = 4,
        AgM9393AcquisitionTriggerModeScheduler = 5,
        /// <summary>
        /// The trigger modes run from 0 to 6 with no gaps.
        /// </summary>
        AgM9393AcquisitionTriggerModeWidebandBurst = 6,
    }

    [Guid("4650077D-9999-495C-A215-41F6D56F7943")]
    public enum AgM9393ChannelFilterShapeEnum {
        AgM9393ChannelFilterShapeNone = 0,
        AgM9393ChannelFilterShapeRectangular = 1,
        AgM9393ChannelFilterShapeGaussian = 2,
        /// <summary>
        /// The value 3 is not used, so RaisedCosine is 4 and RootRaisedCosine is 5, and the gap
        /// must be kept to match the native values.
        /// </summary>
        AgM9393ChannelFilterShapeRaisedCosine = 4,
        AgM9393ChannelFilterShapeRootRaisedCosine = 5,
    }

    [Guid("C32E3F4E-EBD3-4C69-8B58-9257E7CF7CA9")]
    public enum AgM9393ConversionEnum {
        AgM9393ConversionSingleHighSide = 0,
        AgM9393ConversionSingleLowSide = 1,
        AgM9393ConversionImageProtect = 2,
        AgM9393ConversionAuto = 3,
    }

    [Guid("CD1A004C-9513-49BC-ABC2-119F7B546239")]
    public enum AgM9393FFTAcquisitionLengthEnum {
        /// <summary>
        /// Each value equals the length it names, so (int)AgM9393FFTAcquisitionLength_256 gives
        /// 256, and the cast can be used directly as a count.
        /// </summary>
        AgM9393FFTAcquisitionLength_64 = 64,
        AgM9393FFTAcquisitionLength_128 = 128,
        AgM9393FFTAcquisitionLength_256 = 256,
        AgM9393FFTAcquisitionLength_512 = 512,
    }

    [Guid("923344E5-C515-4FB2-94DA-7AE505589DAD")]
    public enum AgM9393FFTWindowShapeEnum {
        AgM9393FFTWindowShapeUniform = 0,
        AgM9393FFTWindowShapeHann = 1,
        AgM9393FFTWindowShapeFlatTop = 2,
        AgM9393FFTWindowShapeHDRFlatTop = 3,
        AgM9393FFTWindowShapeGaussian = 4,
    }

    [Guid("EF2CA2E8-4B48-4C3C-AB56-B73D9E588705")]
    public enum AgM9393IQUnitsEnum {
        /// <summary>
        /// The IQ units run from 0 to 2.
        /// </summary>
        AgM9393IQUnitsSquareRootMilliWatts = 0,
        AgM9393IQUnitsVoltsPeak = 1,
        AgM9393IQUnitsVolts = 2,
    }

    [Guid("D795C3E8-5614-498D-8D79-6C0AAF83E32B")]
    public enum AgM9393MemoryModeEnum {
        AgM9393MemoryModeNormal = 0,
        AgM9393MemoryModeLargeAcquisition = 1,
    }

    [Guid("C79CD679-2032-4857-8CB5-CAF1778B8851")]
    public enum AgM9393PowerUnitsEnum {
        AgM9393PowerUnitsVoltsPeakSquared = 0,
        /// <summary>
        /// The power units include both linear and logarithmic choices, and the integer is all that
        /// is sent to the driver.
        /// </summary>
        AgM9393PowerUnitsdBm = 1,
        AgM9393PowerUnitsdBmPerHz = 2,
        AgM9393PowerUnitsVoltsSquared = 3,
    }

    [Guid("39BCBC69-6C78-4361-818F-0BDD41DF93CB")]
    public enum AgM9393PreamplifierModesEnum {
        /// <summary>
        /// Auto is 0, the default value of this enum type, so an unassigned field of this type
        /// means Auto.
        /// </summary>
        AgM9393PreamplifierModesAuto = 0,
        AgM9393PreamplifierModesOn = 1,
        AgM9393PreamplifierModesOff = 2,
    }

    [Guid("927380D1-07B4-4D99-B807-71B52C17BC5A")]
    public enum AgM9393SampleSizeEnum {
        /// <summary>
        /// These values are selectors, not bit counts. For example, (int)AgM9393SampleSize64Bits
        /// gives 1, not 64.
        /// </summary>
        AgM9393SampleSize32Bits = 0,
        AgM9393SampleSize64Bits = 1,
    }
}
