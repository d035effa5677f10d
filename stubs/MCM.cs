// Stand-in of the MCM settings library (namespaces MCM.*), written from what src/ calls: the
// attributes that describe a setting, and global settings kept as one instance per type. It shows
// no menu and saves nothing; a build for the game references MCM's own assembly in its place.
using System;

namespace MCM.Abstractions.Attributes
{
    /// <summary>
    /// What every setting's attribute carries: its name in the menu, a hint, its order and whether
    /// a change needs a restart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class BaseSettingPropertyAttribute : Attribute
    {
        protected BaseSettingPropertyAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public string HintText { get; set; }

        public int Order { get; set; }

        public bool RequireRestart { get; set; }
    }

    /// <summary>
    /// The group that a setting is shown under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingPropertyGroupAttribute : Attribute
    {
        public SettingPropertyGroupAttribute(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }

        public int GroupOrder { get; set; }
    }
}

namespace MCM.Abstractions.Attributes.v2
{
    public sealed class SettingPropertyBoolAttribute : MCM.Abstractions.Attributes.BaseSettingPropertyAttribute
    {
        public SettingPropertyBoolAttribute(string displayName) : base(displayName)
        {
        }
    }

    /// <summary>
    /// A whole number between the two limits, shown in the format given.
    /// </summary>
    public sealed class SettingPropertyIntegerAttribute : MCM.Abstractions.Attributes.BaseSettingPropertyAttribute
    {
        public SettingPropertyIntegerAttribute(string displayName, int minValue, int maxValue, string valueFormat) : base(displayName)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            ValueFormat = valueFormat;
        }

        public int MinValue { get; }

        public int MaxValue { get; }

        public string ValueFormat { get; }
    }
}

namespace MCM.Abstractions.Settings.Base.Global
{
    /// <summary>
    /// Settings global to the game: one instance per type, made on first use and kept, so that
    /// what is set on it is what its next reader sees.
    /// </summary>
    public abstract class GlobalSettings<T> where T : GlobalSettings<T>, new()
    {
        private static T instance;

        public static T Instance => instance ?? (instance = new T());
    }

    /// <summary>
    /// Global settings described by attributes on their properties.
    /// </summary>
    public abstract class AttributeGlobalSettings<T> : GlobalSettings<T> where T : GlobalSettings<T>, new()
    {
        /// <summary>
        /// Keys the saved settings.
        /// </summary>
        public abstract string Id { get; }

        public abstract string DisplayName { get; }

        public virtual string FolderName => "";

        public virtual string Format => "json";
    }
}
