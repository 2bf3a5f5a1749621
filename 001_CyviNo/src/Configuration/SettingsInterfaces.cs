/*
 * Contracts for the settings system: a keyed collection of settings items, a settings model with
 * untyped and typed value views plus change notification, a provider that loads and saves such a
 * collection, and flag and status enums.
 */
using System;
using System.Collections.Generic;

namespace CyviNo.Configuration
{
    public interface IConfigurationResource : IDictionary<string, SettingsItemBase>
    {
        void Add(SettingsItemBase value);
    }

    public interface ISettingsModelBase : IEquatable<object>
    {
        SettingLevelType Level { get; set; }

        string Argument { get; set; }

        string Description { get; set; }

        string Title { get; set; }

        object Value { get; set; }

        object DefaultValue { get; set; }

        string BuildArgument();

        int GetHashCode();

        event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public interface ISettingsModelBase<T> : ISettingsModelBase, IEquatable<ISettingsModelBase<T>>
    {
        /// <summary>
        /// The new keyword hides the object-typed Value of ISettingsModelBase, so an implementer
        /// must supply both the typed and the untyped property.
        /// </summary>
        new T Value { get; set; }

        new T DefaultValue { get; set; }
    }

    public interface ISettingsProperty
    {
        string SettingName { get; set; }

        Type SettingType { get; set; }
    }

    public interface ISettingsProvider
    {
        void Load(IConfigurationResource collection);
        void Save(IConfigurationResource collection);
    }

    public enum LastUpdateStatus
    {
        None = 0,
        CheckingUpdateInProgress = 1,
        UpdateAvailable = 2,
        DownloadInProgress = 3,
        NewUpdaterRestarted = 4,
        CheckingUpdateError = 100,
        DownloadError = 200
    }

    /// <summary>
    /// Values are powers of two, so levels combine with bitwise OR; for example Display | Saveable
    /// equals 6.
    /// </summary>
    [Flags]
    public enum SettingLevelType
    {
        None = 0,
        Public = 1,
        Display = 2,
        Saveable = 4,
        DisplayLiveOnly = 8
    }
}
