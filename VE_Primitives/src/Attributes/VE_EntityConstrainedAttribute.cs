/*
 * Specializes an entity attribute for values that refer to entities of type T, keeping the main
 * collection of T and a cached referred-to entity. Each value change through the base
 * SetCurrentValue calls ResetReference, which clears that cache. Constructors without an owner
 * take the runtime model and string manager from the main collection instead.
 */
using System;
using VE_Primitives.Collections;
using VE_Primitives.Entity;
using VentityGlobals;

namespace VE_Primitives.Attributes
{
    public class VE_EntityConstrainedAttribute<T> : VE_EntityAttribute where T : VE_EntityTypeBase
    {
        private T m_referredToEntity;
        //*** this is the main target of our queries ***

        // flag to control same-time-slice multiple warnings for elements in a set.
        private bool m_firstwarninggiven;
        private VE_MainCollection<T> _myMainCollection;


        public VE_EntityConstrainedAttribute(int attributeIndex, string attributename, VE_EntityTypeBase mainCollection) : base(attributeIndex,attributename)
        {
            // The as cast gives null, rather than throwing, when the passed collection is not a
            // VE_MainCollection<T>.
            _myMainCollection = mainCollection as VE_MainCollection<T>;
            // The owner-less base constructor finds no runtime model yet, so the model and string
            // manager are taken from the main collection here.
            MyRuntimeModel = mainCollection.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
        }

        public VE_EntityConstrainedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename,
            Func<string> initialvalue, VE_EntityTypeBase mainCollection)
            : base(owner, attributeIndex, attributename, initialvalue)
        {
            _myMainCollection = mainCollection as VE_MainCollection<T>;
            MyRuntimeModel = mainCollection.MyRuntimeModel;
        }

        public VE_EntityConstrainedAttribute(int attributeIndex, string attributename, VE_EntityTypeBase mainCollection,Func<bool> resetFunction) : base(attributeIndex,attributename,resetFunction)
        {
            _myMainCollection = mainCollection as VE_MainCollection<T>;
            MyRuntimeModel = mainCollection.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
        }

        public VE_EntityConstrainedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename,
            Func<string> initialvalue, VE_EntityTypeBase mainCollection, Func<bool> resetFunction)
            : base(owner, attributeIndex, attributename, initialvalue, resetFunction)
        {
            _myMainCollection = mainCollection as VE_MainCollection<T>;
            MyRuntimeModel = mainCollection.MyRuntimeModel;
        }

        /// <summary>
        /// clears the attribute a referred to entity
        /// </summary>
        public T referredtoentity
        {
            // The assigned value is ignored; any assignment only clears the cached entity.
            set { m_referredToEntity = default(T); }
        }

        public override void ResetReference()
        {
            m_referredToEntity = default(T);
        }

        public override string BaseTypeName()
        {
            return typeof(T).Name;
        }

        public override string ToString()
        {
            // Names the attribute through the owner's user-facing name and appends T's type name,
            // e.g. "Attribute speed=slow, constrained to Prey."
            return string.Format("Attribute {0}={1}, constrained to {2}.", Owner.GetUserAttributeName(AttributeIndex), CurrentValue, typeof(T).Name);
        }
    }
}
