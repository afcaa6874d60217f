// Stand-in for the Signal Studio host framework: settings, the named values a model shows in its property grid.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace SignalStudio
{
    /// <summary>
    /// A named setting of a model. Raises PropertyChanged("Value") when its value changes.
    /// </summary>
    public abstract class Setting : INotifyPropertyChanged
    {
        protected Setting(string name)
        {
            Name = name;
            Visible = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public bool Visible { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>The editor a property grid opens for the value (e.g. an address editor).</summary>
        public UITypeEditor Editor { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A setting holding a value of type T.
    /// </summary>
    public class Setting<T> : Setting
    {
        private T value;
        private T defaultValue;
        private T[] validValues = new T[0];

        public Setting(string name)
            : base(name)
        {
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>Sets the default value and the value to it.</summary>
        public Setting<T> Init(T value)
        {
            defaultValue = value;
            Value = value;
            return this;
        }

        /// <summary>Sets the value back to the default value.</summary>
        public Setting<T> Init()
        {
            Value = defaultValue;
            return this;
        }

        /// <summary>Records the values the setting may take (the choices a property grid offers).</summary>
        public void ValidValues(params T[] values)
        {
            validValues = values;
        }
    }

    /// <summary>
    /// A setting holding a double; the kind of setting that Ranges limits.
    /// </summary>
    public class DoubleSetting : Setting<double>
    {
        public DoubleSetting(string name)
            : base(name)
        {
        }
    }

    public static class SettingExtensions
    {
        /// <summary>Makes the setting read-only (or editable) and returns it.</summary>
        public static Setting ReadOnly(this Setting setting, bool readOnly)
        {
            setting.ReadOnly = readOnly;
            return setting;
        }
    }
}
