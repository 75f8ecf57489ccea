/*
 * Process-wide registry mapping a service type and an optional name to one instance. Register and
 * Unregister change entries, while GetService and TryGetService look them up. Each of these takes
 * the shared lock, so the dictionary and lists are only touched while it is held. The key is the
 * generic type argument, not the runtime type, so a service registered as an interface must be
 * resolved as that same interface. A null name is treated as the empty string, which is also the
 * default name.
 */
using System.Collections.Generic;
using System.Linq;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib.Exceptions;

namespace GarroTia.RemotingSharedLib.Service
{
    public class ServiceLocator
    {
        /// <summary>
        /// One list per registered type; each name appears at most once in a list because Register
        /// reuses a matching entry.
        /// </summary>
        private readonly Dictionary<System.Type, LinkedList<ServiceEntry>> _services;
        private readonly object _syncLock;

        /// <summary>
        /// Private, so the only instance is the one held by LazySingletonInitializer.
        /// </summary>
        private ServiceLocator()
        {
            _syncLock = new object();
            _services = new Dictionary<System.Type, LinkedList<ServiceEntry>>();
        }

        public static ServiceLocator Instance
        {
            get { return LazySingletonInitializer.Instance; }
        }

        /// <summary>
        /// Callers hold _syncLock. When createIfNotExists is false, an unknown type yields null
        /// rather than a newly added empty list.
        /// </summary>
        private LinkedList<ServiceEntry> GetEntries<TService>(bool createIfNotExists)
        {
            LinkedList<ServiceEntry> entries;
            if (!_services.TryGetValue(typeof(TService), out entries))
            {
                if (createIfNotExists)
                {
                    entries = new LinkedList<ServiceEntry>();
                    _services[typeof(TService)] = entries;
                }
            }
            return entries;
        }

        public void Register<TService>(TService service)
        {
            Register(service, string.Empty);
        }

        /// <summary>
        /// Registering an existing name replaces its instance instead of adding an entry;
        /// registering A and then B under the empty name leaves one entry that resolves to B.
        /// </summary>
        public void Register<TService>(TService service, string name)
        {
            lock (_syncLock)
            {
                name = name ?? string.Empty;

                LinkedList<ServiceEntry> entries = GetEntries<TService>(true);
                ServiceEntry existingEntry =
                    entries.FirstOrDefault(e => e.Name == name);

                if (existingEntry == null)
                {
                    existingEntry = new ServiceEntry(name, service);
                    entries.AddLast(existingEntry);
                }
                // For a new entry this repeats the constructor's value; for an existing entry it
                // is the replacement.
                existingEntry.Service = service;
            }
        }

        public void Unregister<TService>(TService service)
        {
            Unregister(service, string.Empty);
        }

        /// <summary>
        /// Matches by name only; the service argument is not compared, so whatever instance is
        /// under that name is removed. For an unknown type, an empty list is still added because
        /// createIfNotExists is true.
        /// </summary>
        public void Unregister<TService>(TService service, string name)
        {
            lock (_syncLock)
            {
                name = name ?? string.Empty;

                LinkedList<ServiceEntry> entries = GetEntries<TService>(true);
                ServiceEntry existingEntry =
                    entries.FirstOrDefault(e => e.Name == name);

                if (existingEntry != null)
                {
                    entries.Remove(existingEntry);
                }
            }
        }

        public TService GetService<TService>()
        {
            return GetService<TService>(string.Empty);
        }

        /// <summary>
        /// Throws ServiceNotFoundException naming the type and name when nothing matches; a null
        /// name appears as empty text in the message.
        /// </summary>
        public TService GetService<TService>(string name)
        {
            TService result;
            if (!TryGetService(name, out result))
            {
                var message = string.Format(
                    "No service registered for type '{0}' and name '{1}'",
                    typeof(TService).FullName,
                    name);
                throw new ServiceNotFoundException(message);
            }
            return result;
        }

        public bool TryGetService<TService>(out TService service)
        {
            return TryGetService(string.Empty, out service);
        }

        /// <summary>
        /// service is set to its default first, so it is null or zero whenever false is returned.
        /// </summary>
        public bool TryGetService<TService>(string name, out TService service)
        {
            service = default(TService);
            lock (_syncLock)
            {
                name = name ?? string.Empty;
                ServiceEntry serviceEntry = null;
                LinkedList<ServiceEntry> entries = GetEntries<TService>(false);
                if (entries != null)
                {
                    serviceEntry = entries.FirstOrDefault(e => e.Name == name);
                }
                if (serviceEntry == null)
                {
                    return false;
                }
                // The cast holds because Register stores only values typed as the same TService
                // under that type's key.
                service = (TService)serviceEntry.Service;
                return true;
            }
        }

        /// <summary>
        /// A nested static class's initializer runs no later than the first read of Instance, and
        /// the runtime runs it once.
        /// </summary>
        private static class LazySingletonInitializer
        {
            internal static readonly ServiceLocator Instance =
                new ServiceLocator();
        }

        /// <summary>
        /// Mutable name and instance pair; Service is overwritten when its name is registered
        /// again.
        /// </summary>
        private class ServiceEntry
        {
            public ServiceEntry(string name, object service)
            {
                Name = name;
                Service = service;
            }

            public string Name { get; set; }
            public object Service { get; set; }
        }
    }

}
