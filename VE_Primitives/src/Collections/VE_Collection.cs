using System;
using System.Collections.Generic;
using System.Linq;

using VE_Primitives.Entity;
using VE_Primitives.Model;

namespace VE_Primitives.Collections
{
    /// <summary>
    /// Members are keyed by EntityUID, so at most one member per UID.
    /// </summary>
    public class VE_Collection<T> : VE_EntityType<VE_Collection<T>>, IVE_Collection where T : VE_EntityTypeBase
    {
        // an array of all current active members of this collection
        // every time a new member is added or removed, this is set to false
        // every time the property 'ActiveArray' is accessed, if ActiveArrayIsCurrent is false
        // then SafeActiveArray is set to a new, updated array with the current membership

        public bool ActiveArrayIsCurrent;

        /// <summary>
        /// Cached snapshot of the members; read it through ActiveArray so a stale copy gets
        /// rebuilt.
        /// </summary>
        public T[] SafeActiveArray;

        protected Dictionary<uint, T> etbDictU = new Dictionary<uint, T>();

        /// <summary>
        /// Kept by hand beside etbDictU rather than read from it, so the two can drift apart.
        /// </summary>
        public double _MyCount { get; set; }

        public VE_Collection(IRuntimeModel myRuntimeModel) : base(myRuntimeModel, null, "") // no parent, no name
        {
            _MyCount = 0;
            IsCollection = true;
        }

        // Use this constructor for collections that are sub collections of an agent type
        public VE_Collection(IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string entityName) : base(myRuntimeModel, parent, entityName)
        {
            _MyCount = 0;
            IsCollection = true;
        }

        public override Type GetCollectedType()
        {
            return typeof (T);
        }


        public virtual void Add(T item)
        {
            // Add throws on a duplicate UID before the count goes up; use AddSafe when the item
            // may already be a member.
            ActiveArrayIsCurrent = false;
            etbDictU.Add(item.EntityUID,item);
            _MyCount++;
        }

        public virtual void AddSafe(T item)
        {
            if (!etbDictU.ContainsKey(item.EntityUID))
            {
                _MyCount++;
                ActiveArrayIsCurrent = false;
                etbDictU.Add(item.EntityUID, item);
            }
        }

        public virtual void Remove(T item)
        {
            // The count drops only when the item was a member.
            ActiveArrayIsCurrent = false;
            if (etbDictU.Remove(item.EntityUID))
                _MyCount--;
        }

        public void Remove(uint entityUID)
        {
            // The count drops only when a member has this UID.
            ActiveArrayIsCurrent = false;
            if (etbDictU.Remove(entityUID))
                _MyCount--;
        }

        public override double GetCount()
        {
            return _MyCount;
        }


        // Provide safe access to the list of collection members

        public T[] ActiveArray
        {
            get
            {
                // Rebuilt only after a change; between changes callers get the same array
                // instance.
                if (!ActiveArrayIsCurrent)
                {
                    // Order follows the dictionary and is not guaranteed to match insertion order.
                    SafeActiveArray = etbDictU.Values.ToArray();
                    ActiveArrayIsCurrent = true;
                }
                return SafeActiveArray;
            }
        }

        public void UpdateActiveArray()
        {
            SafeActiveArray = etbDictU.Values.ToArray();
            ActiveArrayIsCurrent = true;
        }

        public override bool IsMemberOf(VE_EntityTypeBase member)
        {
            if (member != null && (etbDictU.ContainsKey(member.EntityUID)))
            {
                return true;
            }
            return false;
        }

        public override bool Contains(uint valueidx)
        {
            return etbDictU.ContainsKey(valueidx);
        }
    }
}
