// Stand-in for EPiServer CMS's dynamic data store: records live in memory for the life of the
// application, in place of the database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace EPiServer.Data.Dynamic
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public string StoreName { get; set; }
        public bool AutomaticallyCreateStore { get; set; }
        public bool AutomaticallyRemapStore { get; set; }
    }

    public class DynamicDataStoreFactory
    {
        private static readonly DynamicDataStoreFactory instance = new DynamicDataStoreFactory();
        private readonly Dictionary<Type, DynamicDataStore> stores = new Dictionary<Type, DynamicDataStore>();

        public static DynamicDataStoreFactory Instance
        {
            get { return instance; }
        }

        /// <summary>The type's store, or null when it was never created and its type does not ask for it.</summary>
        public DynamicDataStore GetStore(Type type)
        {
            lock (stores)
            {
                var attribute = (EPiServerDataStoreAttribute)Attribute.GetCustomAttribute(type, typeof(EPiServerDataStoreAttribute));
                if (!stores.ContainsKey(type) && attribute != null && attribute.AutomaticallyCreateStore)
                    stores[type] = new DynamicDataStore();
                return stores.ContainsKey(type) ? stores[type] : null;
            }
        }

        public DynamicDataStore CreateStore(Type type)
        {
            lock (stores)
            {
                if (!stores.ContainsKey(type))
                    stores[type] = new DynamicDataStore();
                return stores[type];
            }
        }
    }

    public class DynamicDataStore
    {
        private static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        // Each record is a one-element box, so a loaded copy keeps pointing at its record across saves.
        private readonly List<object[]> records = new List<object[]>();
        private readonly ConditionalWeakTable<object, object[]> loadedFrom = new ConditionalWeakTable<object, object[]>();

        /// <summary>Copies of the stored records of type T.</summary>
        public IEnumerable<T> LoadAll<T>()
        {
            lock (records)
            {
                var copies = new List<T>();
                foreach (var record in records.Where(r => r[0] is T))
                {
                    var copy = (T)clone.Invoke(record[0], null);
                    loadedFrom.Add(copy, record);
                    copies.Add(copy);
                }
                return copies;
            }
        }

        /// <summary>Updates the record that value was loaded from, or adds value as a new record.</summary>
        public void Save(object value)
        {
            lock (records)
            {
                object[] record;
                if (!loadedFrom.TryGetValue(value, out record))
                {
                    record = new object[1];
                    records.Add(record);
                    loadedFrom.Add(value, record);
                }
                record[0] = clone.Invoke(value, null);
            }
        }
    }
}
