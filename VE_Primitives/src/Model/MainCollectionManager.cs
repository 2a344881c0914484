/*
 * Keeps, for each entity type, the collection entity that holds its members, plus one registered
 * entity per runtime type, and resolves lookups by type, key or type name. Adding a main
 * collection also registers it as a singleton, so lookups that miss in a collection fall back to
 * the singleton dictionary. Snapshot arrays and the name-to-type dictionary are cached. Each add
 * clears a Current flag, and the readers rebuild the cache on their next use.
 */
using System;
using System.Linq;
using JalsaRio;
using System.Collections.Generic;
using VE_Primitives.Entity;


namespace VE_Primitives.Model
{
    public class MainCollectionManager
    {

        /// <summary>
        /// Keyed by the Type passed to AddMainCollection; each value is a collection entity whose
        /// AddNew, GetEntityOrNull and GetFirstEntityByType do the per-member work.
        /// </summary>
        public Dictionary<Type, VE_EntityTypeBase> MainCollectionDictionary;
        /// <summary>
        /// Keyed by each entity's runtime type, holding at most one entity per type; main
        /// collections are entered here too.
        /// </summary>
        public Dictionary<Type, VE_EntityTypeBase> SingletonDictionary;

        /// <summary>
        /// Each Current flag tells whether the matching cached array or name dictionary still
        /// matches the dictionaries; adds clear it and readers rebuild lazily.
        /// </summary>
        private bool AllTypesArrayCurrent { get; set; }
        private bool AllSingletonsArrayCurrent { get; set; }

        private VE_EntityTypeBase[] m_AllMainCollectionsArray;
        private VE_EntityTypeBase[] m_AllSingletonsArray;
        private bool AllTypeDictionaryCurrent { get; set; }

        private Dictionary<string, Type> AllTypesDictionary = new Dictionary<string, Type> { };

        public MainCollectionManager()
        {
            MainCollectionDictionary = new Dictionary<Type, VE_EntityTypeBase>() { };
            SingletonDictionary = new Dictionary<Type, VE_EntityTypeBase>() { };
        }

        public VE_EntityTypeBase MainCollection(Type T)
        {
            return MainCollectionDictionary.GetValueOrNull(T);
        }

        public void AddMainCollection(Type T, VE_EntityTypeBase mainCollection)
        {
            // Dictionary.Add throws if T is already registered, before the singleton step runs.
            MainCollectionDictionary.Add(T, mainCollection);
            // Registering under the collection's own runtime type lets GetEntity and
            // GetFirstEntityByType fall back to it and puts its type into the name lookup.
            AddSingleton( mainCollection );

            AllTypeDictionaryCurrent = false;
            AllTypesArrayCurrent = false;
        }

        public void AddSingleton(VE_EntityTypeBase singletonentity)
        {
            var singletonType = singletonentity.GetType();
            // A later entity of an already present type is ignored, so the first one registered
            // stays.
            if (!SingletonDictionary.ContainsKey(singletonType))
            {
                SingletonDictionary.Add(singletonType, singletonentity);
                AllTypeDictionaryCurrent = false;
                AllSingletonsArrayCurrent = false;
            }
        }

        public VE_EntityTypeBase GetEntity(Type T, uint keyvalue)
        {
            VE_EntityTypeBase Value = null;
            VE_EntityTypeBase mainCollection = MainCollection(T);

            if (mainCollection != null)
            {
                Value = mainCollection.GetEntityOrNull(keyvalue);
            }

            // Falls back to the singleton of type T when there is no collection or no member with
            // that key; returns null if neither exists.
            if (Value == null) SingletonDictionary.TryGetValue(T, out Value);

            return Value;
        }

        public VE_EntityTypeBase GetFirstEntityByType(Type T)
        {
            VE_EntityTypeBase Value = null;
            VE_EntityTypeBase mainCollection = MainCollection(T);

            if (mainCollection != null) Value = mainCollection.GetFirstEntityByType();
            if (Value == null) SingletonDictionary.TryGetValue(T, out Value);

            return Value;
        }

        public Type GetTypeFromName(string entitytypename)
        {
            if (!AllTypeDictionaryCurrent) BuildAllTypesDictionary();
            Type T;
            AllTypesDictionary.TryGetValue(entitytypename, out T);
            return T;
        }

        public bool AddToMainCollection(int mainCollectionIndex, uint UID, VE_EntityTypeBase etb)
        {
            if (!AllTypesArrayCurrent) 
            {
                m_AllMainCollectionsArray = MainCollectionDictionary.Values.ToArray();
                AllTypesArrayCurrent = true;
            }
            
            // mainCollectionIndex is a position in the array built from
            // MainCollectionDictionary.Values, so it must match that order; an index outside it
            // throws.
            return m_AllMainCollectionsArray[mainCollectionIndex].AddNew(UID, etb);
        }

        public VE_EntityTypeBase GetSingleton(Type T)
        {
            VE_EntityTypeBase Value = null;
            SingletonDictionary.TryGetValue(T, out Value);
            return Value;
        }

        public VE_EntityTypeBase[] AllTypesArray
        {
            get
            {
                if (!AllTypesArrayCurrent)
                {
                    m_AllMainCollectionsArray = MainCollectionDictionary.Values.ToArray();
                    AllTypesArrayCurrent = true;
                }
                return m_AllMainCollectionsArray;
            }
        }

        public VE_EntityTypeBase[] AllSingletonsArray
        {
            get
            {
                if (!AllSingletonsArrayCurrent)
                {
                    m_AllSingletonsArray = SingletonDictionary.Values.ToArray();
                    AllSingletonsArrayCurrent = true;
                }
                return m_AllSingletonsArray;
            }
        }

        public void BuildAllTypesDictionary()
        {
            AllTypesDictionary = new Dictionary<string, Type> { };
            // Main collections contribute the type they collect, keyed by its simple Name.
            foreach (VE_EntityTypeBase etb in AllTypesArray)
            {
                try
                {
                    Type T = etb.GetCollectedType();
                    AllTypesDictionary.Add(T.Name, T);
                }
                catch (Exception)
                {
                    // A null collected type or a name already present throws and is skipped, so
                    // the first type with a given name wins.
                    continue;
                }
            }

            // Singletons contribute their own type; since main collections sit in
            // SingletonDictionary too, the collection types themselves are also added.
            foreach (VE_EntityTypeBase etb in AllSingletonsArray)
            {
                try
                {
                    Type T = etb.GetType();
                    AllTypesDictionary.Add(T.Name, T);
                }
                catch (Exception)
                {
                    continue;
                }
            }
            AllTypeDictionaryCurrent = true;
        }


    }
}
