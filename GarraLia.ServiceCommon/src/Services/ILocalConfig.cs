/*
 * Declares a keyed configuration store with typed reads that take a fallback default, plus writes,
 * deletes and a flush, a separate keyed cache, and a BMR restore flag that can be tested and
 * reset.
 */
namespace GarraLia.ServiceCommon.Services
{
	using System.Collections.Generic;

	public interface ILocalConfig
    {
        Dictionary<string, object> GetAllValues();
        T GetKeyValue<T>(string keyName, T defaultValue);
        void SetKeyValue<T>(string keyName, T value);
        void DeleteValue(string keyName);
        void Flush();
        bool IsBMRRestoreFlag();
        void ResetBMRRestoreFlag();
        T GetSavedCache<T>(string keyName);
        void ResetCache();
        void SaveToCache<T>(string keyName, T value);
    }
}
