/*
 * A hardware resource record for PXI modules, filled from a connected driver by one
 * UpdateConnection overload per driver interface. Each overload calls ClearData, builds Identity
 * from manufacturer, model, serial and firmware joined by ", ", copies those values into separate
 * properties, and sets Connected. The IKtM9420 overload differs in two ways: it adds the Slot to
 * the serial inside Identity, and it takes ExtOptions from license files on disk rather than from
 * the driver.
 */
using System;
using System.Linq;
using Agilent.AgM938x.Interop;
using Agilent.AgM9391.Interop;
using Agilent.AgM9393.Interop;
using Keysight.KtM9420.Interop;
using System.IO;

namespace SignalStudio.PxiInstruments
{
    public class PxiHardwareResource : HardwareResource
    {

        public PxiHardwareResource()
        {

        }


        public override void UpdateConnection(Instrument scpi)
        {
        }


        /// <summary>
        /// Read only by the IKtM9420 overload when it builds Identity, so it must be set before
        /// that overload runs.
        /// </summary>
        public int Slot
        {
            get;
            set;
        }
        public string Address
        {
            get;
            set;
        }
        public string ReferenceModuleAddress
        {
            get;
            set;
        }

        /// <summary>
        /// ClearData runs before any property is assigned, then Connected is set last.
        /// </summary>
        public virtual void UpdateConnection(AgM938x M938x)
        {
            ClearData();
            Identity = String.Format("{0}, {1}, {2}, {3}", M938x.Identity.InstrumentManufacturer,
                        M938x.Identity.InstrumentModel, M938x.System.SerialNumber, M938x.Identity.InstrumentFirmwareRevision);


            ModelNumber = M938x.Identity.InstrumentModel;
            Manufacturer = M938x.Identity.InstrumentManufacturer;
            FirmwareRevision = M938x.Identity.InstrumentFirmwareRevision;
            SerialNumber = M938x.System.SerialNumber;
            Options = M938x.System.Options;
            ExtOptions = M938x.System.Licensing.InstalledLicenses;
            Connected = true;
        }
        public virtual void UpdateConnection(AgM9391 M9391)
        {
            ClearData();
            Identity = String.Format("{0}, {1}, {2}, {3}", M9391.Identity.InstrumentManufacturer,
                  M9391.Identity.InstrumentModel, M9391.System.SerialNumber, M9391.Identity.InstrumentFirmwareRevision);


            ModelNumber = M9391.Identity.InstrumentModel;
            Manufacturer = M9391.Identity.InstrumentManufacturer;
            FirmwareRevision = M9391.Identity.InstrumentFirmwareRevision;
            SerialNumber = M9391.System.SerialNumber;
            Options = M9391.System.Options;
            ExtOptions = M9391.System.Licensing.InstalledLicenses;
            Connected = true;
        }
        public virtual void UpdateConnection(AgM9393 M9393)
        {
            ClearData();
            Identity = String.Format("{0}, {1}, {2}, {3}", M9393.Identity.InstrumentManufacturer,
                  M9393.Identity.InstrumentModel, M9393.System.SerialNumber, M9393.Identity.InstrumentFirmwareRevision);


            ModelNumber = M9393.Identity.InstrumentModel;
            Manufacturer = M9393.Identity.InstrumentManufacturer;
            FirmwareRevision = M9393.Identity.InstrumentFirmwareRevision;
            SerialNumber = M9393.System.SerialNumber;
            Options = M9393.System.Options;
            ExtOptions = M9393.System.Licensing.InstalledLicenses;
            Connected = true;
        }

        /// <summary>
        /// Example: serial ABC in slot 4 makes the third Identity field "ABC Slot: 4", while
        /// SerialNumber stays "ABC". Options is not assigned in this overload.
        /// </summary>
        public virtual void UpdateConnection(IKtM9420 ktM9420)
        {
            ClearData();
            Identity = String.Format("{0}, {1}, {2}, {3}", ktM9420.Identity.InstrumentManufacturer,
                  ktM9420.Identity.InstrumentModel, ktM9420.System.SerialNumber + " Slot: " + Slot.ToString(), ktM9420.Identity.InstrumentFirmwareRevision);


            ModelNumber = ktM9420.Identity.InstrumentModel;
            Manufacturer = ktM9420.Identity.InstrumentManufacturer;
            FirmwareRevision = ktM9420.Identity.InstrumentFirmwareRevision;
            SerialNumber = ktM9420.System.SerialNumber;

            // Extended options come from the license folder scan, not from the driver.
            ExtOptions = ReadInstalledLicenses();
            Connected = true;

        }

        /// <summary>
        /// Scans only the top-level files of the license folder. Each matching file adds a comma
        /// plus its upper-cased name without extension, so a non-empty result starts with a comma:
        /// files a.lic and b.lic give ",A,B". Order follows GetFiles and is not sorted. A missing
        /// folder makes GetFiles throw, and that exception reaches the UpdateConnection caller.
        /// </summary>
        public static string ReadInstalledLicenses()
        {
            string Licences = "";
            //the location of latest m9300 license file
            string[] filePaths = Directory.GetFiles(@"C:\Program Files\Agilent\licensing");

            foreach (string filePath in filePaths)
            {
                if (filePath.Contains("lic"))
                {
                    Licences = Licences + "," + Path.GetFileNameWithoutExtension(filePath).ToUpper();
                }
            }

            return Licences;
        }


    }



    /// <summary>
    /// A plain holder that PxiAddressEditor fills from each session's Name, SoftwareModuleName and
    /// DriverSetup child elements.
    /// </summary>
    public class IviDriverSession
    {
        public string Name { get; set; }
        public string SoftwareModuleName { get; set; }
        public string DriverSetup { get; set; }


    }
}
