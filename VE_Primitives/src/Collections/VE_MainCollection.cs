/*
 * Keeps every entity of type T ever registered, keyed by UID, alongside the active membership
 * inherited from the base collection. AddNew assigns or validates a UID and registers the entity
 * in both dictionaries, unless it refuses a duplicate. It also queues the entity for
 * initialization and, during end of cycle, for end-of-cycle creation. Remove touches only the
 * active set, so GetEntity and AllEntitiesOfType still find removed entities.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using JalsaRio;

using VE_Primitives.Action;
using VE_Primitives.Entity;
using VentityGlobals;
using VE_Primitives.Model;

namespace VE_Primitives.Collections
{
    /// <summary>
    /// Main collections are equivalent to the actived entities. Main collection
    /// maintains both a dictionary and a List of all acived entities
    /// </summary>
    ///
    /// <typeparam name="T"></typeparam>

    public class VE_MainCollection<T> : VE_Collection<T> where T : VE_EntityTypeBase
    {
        public string BaseTypeName { get; set; }

        public string NameTemplate { get; set; }

        public List<T> EndOfCycleCreationList { get; set; }

        public List<T> InitializationList { get; set; }

        public bool InitialEquationsRequired { get; set; }



        /// <summary>
        /// Holds every entity registered through AddNew. Nothing here removes entries, unlike the
        /// active dictionary in the base class.
        /// </summary>
        public Dictionary<uint, T> AllContainedEntitiesDictionaryU = new Dictionary<uint, T>();

        /// <summary>
        /// Holds the next number for generated names, shared by the plain and collision naming
        /// paths.
        /// </summary>
        private int m_instanceNdx = 1;

        public VE_MainCollection(IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string filterAttributeValues) : base(myRuntimeModel, null, "") // note that this assumes that main collections don't have parents (they don't)
        {
            // E.g. for T named Cell, BaseTypeName is "Cell_" and generated names run "Cell_0001",
            // "Cell_0002" and so on.
            BaseTypeName = typeof (T).Name + "_";
            NameTemplate = BaseTypeName + "_{0:D4}";

            EndOfCycleCreationList = new List<T>();

            InitializationList = new List<T>();
        }


        public override bool AddNew(uint EUID, VE_EntityTypeBase item)
        {
            bool recreate = false;
            string name; string multikeybase = null;

            // A nonzero UID, or any collection, keeps the caller's UID. A zero UID on a
            // non-collection gets a generated name whose string index becomes the UID.
            if ((EUID > 0) || item.IsCollection)
            {
                if (!AllContainedEntitiesDictionaryU.ContainsKey(EUID))
                {
                    AllContainedEntitiesDictionaryU.Add(EUID, item as T);
                    ActiveArrayIsCurrent = false;
                    MyRuntimeModel.RTModel_MainArraysAreSafe = false;
                 }
                 else
                {
                    // A duplicate UID in the multikey range is refused with a warning. Below that
                    // range, the UID's user name plus "_" becomes the base of a fresh generated
                    // name.
                    if (EUID >= UIDManager.MULTIKEY_START)
                    {
                        var keyName = MyRuntimeModel.MyUIDManager.UIDName(EUID);
                        string error = "Duplicate Entity Create for type " + item.GetEntityTypeName() + " Key = " + keyName;
                        MyRuntimeModel.AddWarning(error, this);
                        return false;
                    }
                    else
                    {
                        multikeybase = MyRuntimeModel.MyStringManager.GetUserName(((int)EUID)) + "_"; // handle EUID collision on multikeys
                        recreate = true;
                    }
                }
            }
            else
            {
                string indexstring = m_instanceNdx.ToString("D4");
                name = BaseTypeName + indexstring;
                m_instanceNdx++;
                try

                {
                    EUID = (uint)MyRuntimeModel.MyStringManager.GetStringIndex(name);
                    // Dictionary.Add throws when the generated name's index is already registered,
                    // and that case falls through to the retry loop using BaseTypeName.
                    AllContainedEntitiesDictionaryU.Add(EUID, item as T);
                    ActiveArrayIsCurrent = false;
                    MyRuntimeModel.RTModel_MainArraysAreSafe = false;
                }
                catch (Exception)
                {
                    multikeybase = BaseTypeName; // handle EUID collision on name strings
                    recreate = true;
                }
            }

            if (recreate)
            {
                // Tries base plus number, raising the number after each failed attempt, until an
                // unused index is found; e.g. if "Cell_0003" is taken, "Cell_0004" is tried next.
                while (true)
                {
                    try
                    {
                        string indexstring = m_instanceNdx.ToString("D4");
                        name = multikeybase + indexstring;
                        EUID = (uint) MyRuntimeModel.MyStringManager.GetStringIndex(name);
                        AllContainedEntitiesDictionaryU.Add(EUID, item as T);
                    }
                    catch (Exception)
                    {
                        m_instanceNdx++;
                        continue;
                    }
                    break;
                }
                // The number that succeeded is consumed so the next generated name does not repeat
                // it.
                m_instanceNdx++;
                MyRuntimeModel.RTModel_MainArraysAreSafe = false;
            }

            // Here the UID is final: it overwrites the entity's EntityUID and the entity becomes
            // an active member.
            item.EntityUID = EUID;
            _MyCount++;
            ActiveArrayIsCurrent = false;
            etbDictU.Add(EUID, item as T);
            // Entities created during end of cycle are also queued on this collection and on the
            // model, and the model is flagged to process them.
            if (MyRuntimeModel.EndOfCycle)
            {
                EndOfCycleCreationList.Add(item as T);
                MyRuntimeModel.EndOfCycleCreationRequired = true;
                MyRuntimeModel.EndOfCycleEntities.Add(item as T);
            }

            // Every accepted entity is queued for initialization until ResetInitialization
            // replaces the list.
            InitializationList.Add(item as T);

            return true;
        }

        public void ResetInitialization()
        {
            InitializationList = new List<T>();
        }

        public override VE_EntityTypeBase GetEntityOrNull(uint key)
        {
            return DictionaryUtils.GetValueOrNull(AllContainedEntitiesDictionaryU, key);
        }

        /// <summary>
        /// The first active member, or null when there is none.
        /// </summary>
        public override VE_EntityTypeBase GetFirstEntityByType()
        {
            return ActiveArray.FirstOrDefault();
        }

        public T GetEntity(string key)
        {
            // The name is turned into a UID through the string manager, then looked up among all
            // entities, active or not.
            uint uid = (uint)MyRuntimeModel.MyStringManager.GetStringIndex(key);
            return DictionaryUtils.GetValueOrNull(AllContainedEntitiesDictionaryU, uid);
        }

        public T GetEntity(uint EUID)
        {
            T entity;
            AllContainedEntitiesDictionaryU.TryGetValue(EUID, out entity);

            return entity;
        }

        public T[] AllEntitiesOfType
        {
            get
            {
                return AllContainedEntitiesDictionaryU.Values.ToArray();
            }
        }

        public override string MemberTypeName
        {
            get
            {
                return typeof(T).Name;
            }
        }

        public override VE_EntityTypeBase[] AllEntitiesOfType_EntityTypeBases
        {
            get
            {
                return AllContainedEntitiesDictionaryU.Values.ToArray();
            }
        }

        public override void Add(T item){
            base.Add(item);
            // Marks the model's main arrays stale after any membership change made through Add or
            // Remove.
            MyRuntimeModel.RTModel_MainArraysAreSafe = false;
        }

        public override void Remove(T item)
        {
            base.Remove(item);
            MyRuntimeModel.RTModel_MainArraysAreSafe = false;
        }
    }
}
