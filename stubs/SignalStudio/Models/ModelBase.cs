// Stand-in for the Signal Studio host framework: the base of every model (capture, playback, instrument models).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SignalStudio
{
    /// <summary>
    /// A model with a name, a parent (up to the application), host services and a list of settings.
    /// </summary>
    public class ModelBase
    {
        private IList<Setting> settingList;

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int Sequence { get; set; }

        /// <summary>The model or application that holds this model; set by the host.</summary>
        public object Parent { get; set; }

        /// <summary>
        /// The settings of the model: its public fields of type Setting, base class first, in declaration order.
        /// Collected on first use.
        /// </summary>
        public IList<Setting> SettingList
        {
            get
            {
                if (settingList == null)
                {
                    settingList = CollectSettings();
                }

                return settingList;
            }
        }

        /// <summary>Replaces the setting list: the model then shares another model's settings.</summary>
        public void UpdateSettingList(IList<Setting> list)
        {
            settingList = list;
        }

        /// <summary>The settings ordered by name.</summary>
        public IList<Setting> SortedSettings()
        {
            return SettingList.OrderBy(s => s.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>Called by the host after the user changed a setting, so that dependent settings follow.</summary>
        public virtual void Couple(Setting currentSetting)
        {
        }

        /// <summary>The nearest parent of type T, or null.</summary>
        public T Ancestor<T>() where T : class
        {
            var parent = Parent;
            while (parent != null)
            {
                if (parent is T found)
                {
                    return found;
                }

                parent = (parent as ModelBase)?.Parent;
            }

            return null;
        }

        /// <summary>The host service of type T (the application's one instance).</summary>
        public T Get<T>() where T : class, new()
        {
            return Singleton<T>.Instance;
        }

        /// <summary>Creates a setting named after the member the expression reads, e.g. x => x.SignalAnalyzerModel.</summary>
        public static Setting<TValue> CreateModelSetting<TModel, TValue>(Expression<Func<TModel, TValue>> member)
        {
            var body = member.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            return new Setting<TValue>(((MemberExpression)body).Member.Name);
        }

        /// <summary>Creates a setting named after the member, initialised to the default value.</summary>
        public static Setting<TValue> CreateModelSetting<TModel, TValue>(Expression<Func<TModel, TValue>> member, TValue defaultValue)
        {
            return CreateModelSetting(member).Init(defaultValue);
        }

        private IList<Setting> CollectSettings()
        {
            var types = new List<Type>();
            for (var type = GetType(); type != typeof(object); type = type.BaseType)
            {
                types.Insert(0, type);
            }

            return types
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(f => typeof(Setting).IsAssignableFrom(f.FieldType))
                .Select(f => (Setting)f.GetValue(this))
                .Where(s => s != null)
                .ToList();
        }
    }

    /// <summary>
    /// Per-type reflection data of models.
    /// </summary>
    public static class TypeCache
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, TypeCacheItem> items =
            new System.Collections.Concurrent.ConcurrentDictionary<Type, TypeCacheItem>();

        public static TypeCacheItem GetItem(Type type)
        {
            return items.GetOrAdd(type, t => new TypeCacheItem(t));
        }
    }

    public class TypeCacheItem
    {
        public TypeCacheItem(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        /// <summary>The accessor of the public field that holds the setting: named settingName or settingName + "Setting".</summary>
        public Accessor<ModelBase, Setting> GetFieldAccessor(string settingName)
        {
            var field = Type.GetField(settingName, BindingFlags.Public | BindingFlags.Instance)
                ?? Type.GetField(settingName + "Setting", BindingFlags.Public | BindingFlags.Instance);
            if (field == null)
            {
                throw new MissingFieldException(Type.FullName, settingName + "Setting");
            }

            return new Accessor<ModelBase, Setting>(field);
        }
    }

    /// <summary>
    /// Sets a field of an object.
    /// </summary>
    public class Accessor<TObject, TValue>
    {
        private readonly FieldInfo field;

        public Accessor(FieldInfo field)
        {
            this.field = field;
        }

        public void SetValue(TObject target, TValue value)
        {
            field.SetValue(target, value);
        }
    }
}
