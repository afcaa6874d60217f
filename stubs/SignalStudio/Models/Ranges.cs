// Stand-in for the Signal Studio host framework: the limits of an instrument's settings.
using System;
using System.Collections.Generic;

namespace SignalStudio.Models
{
    /// <summary>
    /// Minimum and maximum of double settings.
    /// </summary>
    public class Ranges
    {
        private readonly Dictionary<DoubleSetting, KeyValuePair<double, double>> limits = new Dictionary<DoubleSetting, KeyValuePair<double, double>>();

        /// <summary>Records the limits of the setting and clips its value to them.</summary>
        public void SetAndClip(DoubleSetting setting, double min, double max)
        {
            limits[setting] = new KeyValuePair<double, double>(min, max);
            Clip(setting);
        }

        /// <summary>Clips the setting's value to its recorded limits, if it has any.</summary>
        public void Clip(DoubleSetting setting)
        {
            if (limits.TryGetValue(setting, out var range))
            {
                setting.Value = Math.Max(range.Key, Math.Min(range.Value, setting.Value));
            }
        }
    }
}
