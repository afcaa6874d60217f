// Stand-in for the Keysight IVI.NET drivers of the PXI chassis (Keysight.KtMPxiChassis) and of its backplane trigger
// manager (Keysight.KtMTrig), and for the helper that names the chassis (Hardware.HardwareClass), over the simulated
// PXI system's chassis.
using System;
using System.Collections.Generic;
using PxiSimulation;

namespace Keysight.KtMTrig
{
    /// <summary>
    /// A session of the chassis' trigger manager. The reservations and routes of the backplane trigger lines belong
    /// to the chassis, so they outlive the session until they are cleared.
    /// </summary>
    public class KtMTrig : IDisposable
    {
        /// <summary>The reserved lines, (segment, line), with the usage and the session resource that reserved them.</summary>
        internal static readonly Dictionary<(int Segment, int Line), (int Usage, string Resource)> Reservations =
            new Dictionary<(int Segment, int Line), (int Usage, string Resource)>();

        /// <summary>The routes: each driven line, (segment, line), with the line that drives it.</summary>
        internal static readonly Dictionary<(int Segment, int Line), (int Segment, int Line)> Routes =
            new Dictionary<(int Segment, int Line), (int Segment, int Line)>();

        /// <param name="resourceName">The chassis' backplane resource, e.g. PXI0::1::BACKPLANE.</param>
        public KtMTrig(string resourceName, bool idQuery, bool reset)
        {
            var chassis = SimulatedSystem.Chassis;
            if (chassis == null || !string.Equals(chassis.Resource, resourceName, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No PXI chassis backplane at '" + resourceName + "'.", nameof(resourceName));
            System = new KtMTrigSystem();
            PXI9 = new KtMTrigPXI9(resourceName);
        }

        public KtMTrigSystem System { get; }

        public KtMTrigPXI9 PXI9 { get; }

        /// <summary>Closes the session; the session holds nothing, the reservations and routes stay.</summary>
        public void Close()
        {
        }

        public void Dispose() => Close();
    }

    public class KtMTrigSystem
    {
        public KtMTrigAdministration Administration { get; } = new KtMTrigAdministration();
    }

    public class KtMTrigAdministration
    {
        public void ClearAllRoutesAndReservationsAllClients()
        {
            KtMTrig.Reservations.Clear();
            KtMTrig.Routes.Clear();
        }
    }

    /// <summary>The PXI_TRIG lines of the backplane's segments.</summary>
    public class KtMTrigPXI9
    {
        private readonly string resource;

        internal KtMTrigPXI9(string resource)
        {
            this.resource = resource;
        }

        /// <summary>
        /// The state of a line: status 0 when it is free, 1 when it is reserved; the usage it was reserved for;
        /// the segment that drives it (its own unless a route drives it from another); the resource of the session that reserved it.
        /// </summary>
        public void GetLineInformation(int segment, int line, out int status, out int usage, out int segmentNumber, out string resourceDescriptor)
        {
            var reserved = KtMTrig.Reservations.TryGetValue((segment, line), out var reservation);
            status = reserved ? 1 : 0;
            usage = reserved ? reservation.Usage : 0;
            segmentNumber = KtMTrig.Routes.TryGetValue((segment, line), out var source) ? source.Segment : segment;
            resourceDescriptor = reserved ? reservation.Resource : string.Empty;
        }

        public void SetReservation(int segment, int line, int usage)
        {
            KtMTrig.Reservations[(segment, line)] = (usage, resource);
        }

        /// <summary>Routes a line of one segment to a line of another; both must be reserved, and the destination driven by no other line.</summary>
        public void SetRoute(int sourceSegment, int sourceLine, int destinationSegment, int destinationLine)
        {
            if (!KtMTrig.Reservations.ContainsKey((sourceSegment, sourceLine)) || !KtMTrig.Reservations.ContainsKey((destinationSegment, destinationLine)))
                throw new InvalidOperationException("Trigger lines must be reserved before they are routed.");
            if (KtMTrig.Routes.TryGetValue((destinationSegment, destinationLine), out var driver) && driver != (sourceSegment, sourceLine))
                throw new InvalidOperationException("Segment " + destinationSegment + " line " + destinationLine + " is already driven from segment " + driver.Segment + " line " + driver.Line + ".");
            KtMTrig.Routes[(destinationSegment, destinationLine)] = (sourceSegment, sourceLine);
        }
    }
}

namespace Keysight.KtMPxiChassis
{
    /// <summary>A session of the PXI chassis.</summary>
    public class KtMPxiChassis : IDisposable
    {
        /// <param name="resourceName">The chassis resource (Hardware.HardwareClass.PxiChassisLocationInfo()).</param>
        public KtMPxiChassis(string resourceName, bool idQuery, bool reset)
        {
            var chassis = SimulatedSystem.Chassis;
            if (chassis == null || !string.Equals(chassis.Resource, resourceName, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No PXI chassis at '" + resourceName + "'.", nameof(resourceName));
            System = new KtMPxiChassisSystem(int.Parse(chassis["number"]));
        }

        public KtMPxiChassisSystem System { get; }

        /// <summary>Closes the session; the session holds nothing.</summary>
        public void Close()
        {
        }

        public void Dispose() => Close();
    }

    public class KtMPxiChassisSystem
    {
        internal KtMPxiChassisSystem(int chassisNumber)
        {
            ChassisNumber = chassisNumber;
        }

        public int ChassisNumber { get; }
    }
}

namespace Keysight.KtMPxiChassis.ChassisControl
{
    /// <summary>
    /// Nothing of this namespace is used, but a file names it in a using directive, and a namespace exists only
    /// through a type: this is that type.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}

namespace Hardware
{
    public static class HardwareClass
    {
        /// <summary>The resource name of the PXI chassis.</summary>
        public static string PxiChassisLocationInfo()
        {
            var chassis = SimulatedSystem.Chassis;
            if (chassis == null)
                throw new InvalidOperationException("The PXI system has no chassis.");
            return chassis.Resource;
        }
    }
}
