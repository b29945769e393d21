// A small working replacement for the Configgy menu library: it finds the settings marked
// [Configgable], keeps their values in a text file per builder beside the program, and builds a
// menu page of controls that the host lists, changes and presses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Configgy
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ConfiggableAttribute : Attribute
    {
        public string DisplayName { get; }

        public ConfiggableAttribute(string path = "", string displayName = null, int orderInList = 0, string description = null) =>
            DisplayName = displayName;
    }

    public interface IConfigElement
    {
        void BindConfig(ConfigBuilder builder, ConfiggableAttribute attribute);
        void BuildElement(RectTransform page);
    }

    /// <summary>A control on a menu page: its label, the text it shows, and what a change or press does.</summary>
    public class ConfigControl : UnityEngine.Component
    {
        public string text;
        public Func<string, bool> change;

        internal static ConfigControl Add(RectTransform page, string label)
        {
            var control = new GameObject(label, (UnityEngine.SceneManagement.Scene)null);
            control.transform.SetParentRaw(page);
            return (ConfigControl)control.Add(new ConfigControl());
        }
    }

    public class ConfigBuilder
    {
        static readonly Dictionary<string, RectTransform> menus = new Dictionary<string, RectTransform>();
        readonly List<(string key, IConfigElement element)> elements = new List<(string, IConfigElement)>();
        public string GUID { get; }
        public string DisplayName { get; }

        /// <summary>The built menu pages, one a builder GUID.</summary>
        public static IEnumerable<RectTransform> Menus => menus.Values;

        public ConfigBuilder(string guid, string menuDisplayName)
        {
            GUID = guid;
            DisplayName = menuDisplayName;
        }

        internal string FilePath => System.IO.Path.Combine(AppContext.BaseDirectory, "config", GUID + ".txt");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Build()
        {
            Assembly caller = Assembly.GetCallingAssembly();
            var saved = File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();
            var page = (RectTransform)new GameObject(DisplayName, null, new RectTransform()).transform;
            foreach (Type type in caller.GetTypes())
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<ConfiggableAttribute>();
                    if (attribute == null || field.GetValue(null) is not IConfigElement element) continue;
                    string key = type.FullName + "." + field.Name;
                    element.BindConfig(this, attribute);
                    if (saved.TryGetValue(key, out string text) && element is IValueText value) value.Load(text);
                    elements.Add((key, element));
                    element.BuildElement(page);
                }
            menus[GUID] = page;
        }

        public IConfigElement[] GetConfigElements() => elements.Select(e => e.element).ToArray();

        internal void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, elements.Where(e => e.element is IValueText).Select(e => e.key + "=" + ((IValueText)e.element).Text));
        }
    }

    internal interface IValueText
    {
        string Text { get; }
        void Load(string text);
    }

    public abstract class ConfigValueElement<T> : IConfigElement, IValueText
    {
        ConfigBuilder builder;
        T value;
        public T DefaultValue { get; }
        public T Value => value;
        protected ConfiggableAttribute Config { get; private set; }
        protected ConfigControl Control { get; private set; }

        protected ConfigValueElement(T defaultValue)
        {
            DefaultValue = defaultValue;
            value = defaultValue;
        }

        public void SetValue(T newValue)
        {
            value = newValue;
            builder?.Save();
            RefreshElementValueCore();
        }

        public void ResetValue() => SetValue(DefaultValue);

        string IValueText.Text => value.ToString();

        // A saved value that doesn't parse keeps the default.
        void IValueText.Load(string text)
        {
            if (TryParse(text, out T parsed)) value = parsed;
        }

        protected virtual bool TryParse(string text, out T parsed)
        {
            parsed = default;
            if (typeof(T).IsEnum)
            {
                object found = Enum.GetValues(typeof(T)).Cast<object>().FirstOrDefault(v => v.ToString() == text);
                if (found != null) parsed = (T)found;
                return found != null;
            }
            try { parsed = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text); return true; }
            catch (Exception) { return false; }
        }

        public void BindConfig(ConfigBuilder builder, ConfiggableAttribute attribute)
        {
            this.builder = builder;
            Config = attribute;
        }

        public void BuildElement(RectTransform page) => BuildElementCore(Config, page);

        // The built-in elements' control: it shows the value and takes a new one by name.
        protected virtual void BuildElementCore(ConfiggableAttribute configgable, RectTransform rect)
        {
            Control = ConfigControl.Add(rect, configgable.DisplayName);
            Control.change = text =>
            {
                if (!TryParse(text, out T parsed)) return false;
                SetValue(parsed);
                return true;
            };
            RefreshElementValueCore();
        }

        protected virtual void RefreshElementValueCore()
        {
            if (Control != null) Control.text = value.ToString();
        }
    }

    public class ConfigKeybind : ConfigValueElement<KeyCode>
    {
        public ConfigKeybind(KeyCode defaultValue) : base(defaultValue) { }
    }

    public class ConfigToggle : ConfigValueElement<bool>
    {
        public ConfigToggle(bool defaultValue) : base(defaultValue) { }
    }

    /// <summary>A choice among the given values; the first is the default.</summary>
    public class ConfigDropdown<T> : ConfigValueElement<T>
    {
        readonly T[] values;

        public ConfigDropdown(T[] values) : base(values[0]) => this.values = values;

        protected override bool TryParse(string text, out T parsed)
        {
            int i = Array.FindIndex(values, v => v.ToString() == text);
            parsed = i >= 0 ? values[i] : default;
            return i >= 0;
        }
    }

    public class ConfigButton : IConfigElement
    {
        readonly Action action;
        readonly string label;
        ConfiggableAttribute config;

        public ConfigButton(Action action, string label = null)
        {
            this.action = action;
            this.label = label;
        }

        public void BindConfig(ConfigBuilder builder, ConfiggableAttribute attribute) => config = attribute;

        public void BuildElement(RectTransform page)
        {
            ConfigControl control = ConfigControl.Add(page, config.DisplayName);
            control.text = "[" + (label ?? config.DisplayName) + "]";
            control.change = _ => { action(); return true; };
        }
    }
}
