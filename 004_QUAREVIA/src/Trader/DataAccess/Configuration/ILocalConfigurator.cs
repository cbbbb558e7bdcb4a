using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
    /// <summary>Where locally kept data is stored.</summary>
    public enum StorageType
    {
        /// <summary>Settings of this user on this machine.</summary>
        PersonalLocal,
        /// <summary>Enablements received from the gateway, kept for the next logon.</summary>
        CachedEnablements,
        /// <summary>Instruments allowed for the accounts, kept for the next logon.</summary>
        AllowedInstruments
    }

    /// <summary>Keeps values on the local machine by storage and section.</summary>
    [ComponentName("LocalConfigurator")]
    public interface ILocalConfigurator
    {
        void Save(StorageType storage, string section, object value);

        /// <summary>The value saved under the section; null when none was saved.</summary>
        object Load(StorageType storage, string section);

        /// <summary>Drops the values of the storage held in memory, so the next load reads them from disk.</summary>
        void ClearCachedData(StorageType storage);
    }
}
