// Stand-in for VISA.NET (Ivi.Visa, Keysight.Visa): resource discovery and PXI sessions over the simulated PXI
// system's description.
using System;
using System.Collections.Generic;
using System.Linq;
using PxiSimulation;

namespace Ivi.Visa
{
    public static class GlobalResourceManager
    {
        /// <summary>The resource names of the simulated system that match a VISA pattern ('?*' matches anything).</summary>
        public static IEnumerable<string> Find(string pattern)
        {
            var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace(@"\?\*", ".*").Replace(@"\?", ".") + "$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return SimulatedSystem.Modules.Select(m => m.Resource).Where(r => regex.IsMatch(r)).ToList();
        }
    }
}

namespace Keysight.Visa
{
    public class PxiSession : IDisposable
    {
        private readonly SimulatedModule module;

        public PxiSession(string resourceName)
        {
            module = SimulatedSystem.Find(resourceName);
            if (module == null)
                throw new ArgumentException("VISA: insufficient location information or the requested device or resource is not present in the system: " + resourceName);
        }

        public string ModelName => module.ModelName;

        public int Slot => module.Slot;

        public void Dispose()
        {
        }
    }
}
