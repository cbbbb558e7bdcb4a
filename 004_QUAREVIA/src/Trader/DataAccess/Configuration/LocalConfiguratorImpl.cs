/*
 * Stores configuration values as XML files, one per storage and section, and keeps each value in
 * an in-memory cache keyed first by storage, then by section. Save writes the file before it
 * updates the cache. Load answers from the cache and reads the file only on a miss.
 * ClearCachedData drops one storage's cache, so the next Load reads from disk again. All three
 * lock the cache dictionary, so calls from several threads run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
    /// <summary>
    /// Keeps each section of a storage in its own XML file under the local application data folder,
    /// and the values read or written in memory until the storage's cache is cleared. Values are of
    /// the primitive types or of a type added to <see cref="SupportedTypesRegistry"/>.
    /// </summary>
    internal sealed class LocalConfiguratorImpl : ILocalConfigurator
    {
        private readonly string _rootFolder;
        private readonly ILogger _logger;
        private readonly Dictionary<StorageType, Dictionary<string, object>> _cache = new Dictionary<StorageType, Dictionary<string, object>>();

        [Microsoft.Practices.Unity.InjectionConstructor]
        public LocalConfiguratorImpl([Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger)
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QUAREVIA"), logger)
        {
        }

        internal LocalConfiguratorImpl(string rootFolder, ILogger logger)
        {
            _rootFolder = rootFolder;
            _logger = logger;
        }

        public void Save(StorageType storage, string section, object value)
        {
            lock (_cache)
            {
                string path = getPath(storage, section);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var stream = File.Create(path))
                    {
                        createSerializer().Serialize(stream, value);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is rethrown with the storage and section in the message, and the
                    // cache keeps its previous value because the assignment below is skipped.
                    throw new LocalConfiguratorException("Cannot save " + storage + "/" + section, ex);
                }
                getCache(storage)[section] = value;
            }
        }

        public object Load(StorageType storage, string section)
        {
            lock (_cache)
            {
                var cache = getCache(storage);
                object value;
                if (cache.TryGetValue(section, out value))
                    return value;

                string path = getPath(storage, section);
                if (File.Exists(path))
                {
                    try
                    {
                        using (var stream = File.OpenRead(path))
                        {
                            value = createSerializer().Deserialize(stream);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Only InvalidOperationException, which XmlSerializer throws for malformed
                        // or unexpected content, is logged and turned into null; I/O errors
                        // propagate to the caller.
                        _logger.Error("Cannot read " + path, ex);
                        value = null;
                    }
                }
                // A missing or unreadable file is cached as null too, so later loads return null
                // without touching the disk until the storage's cache is cleared or the section is
                // saved.
                cache[section] = value;
                return value;
            }
        }

        public void ClearCachedData(StorageType storage)
        {
            lock (_cache)
            {
                _cache.Remove(storage);
            }
        }

        private Dictionary<string, object> getCache(StorageType storage)
        {
            Dictionary<string, object> cache;
            if (!_cache.TryGetValue(storage, out cache))
                _cache[storage] = cache = new Dictionary<string, object>();
            return cache;
        }

        private string getPath(StorageType storage, string section)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Characters that are not allowed in file names become underscores, so a section
            // "Grid/Main" maps to Grid_Main.xml.
            var fileName = new string((section ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            return Path.Combine(Path.Combine(_rootFolder, storage.ToString()), fileName + ".xml");
        }

        private static XmlSerializer createSerializer()
        {
            // A new serializer is created on every call, so it picks up types registered since the
            // last call; the object root lets any registered type be stored under one element
            // name.
            return new XmlSerializer(typeof(object), SupportedTypesRegistry.GetRegisteredTypes().ToArray());
        }
    }
}
