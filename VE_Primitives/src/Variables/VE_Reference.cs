using System;
using System.Collections.Generic;
using VE_Primitives.Action;
using VE_Primitives.Attributes;
using VE_Primitives.Entity;
using VE_Primitives.Model;


namespace VE_Primitives.Variables
{
    /// <summary>
    /// A wrapper holding a reference to an entity of the given type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class VE_Reference<T> : IReferenceReset where T: VE_EntityTypeBase
    {
        /// <summary>
        /// The target entity.
        /// </summary>
        public T TargetEntity;       

        /// <summary>
        /// Func to set the target based on a criteria
        /// </summary>
        private Func<T> m_selector;

        //More additions to the Selector to cover more cases of the reference to be resolved

        /// <summary>
        /// Create a new subcollection in case that came up null
        /// </summary>
        private Func<T> m_newSubCollection;

        /// <summary>
        /// Optional. When set, its UID is used only to name the missing target in the
        /// null-reference warning; when it is null, UID 0 is passed to the name lookup instead.
        /// </summary>
        private Func<uint> m_getUID;

        /// <summary>
        /// The name of the reference variable. 
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// the owner entity
        /// </summary>
        private VE_EntityTypeBase m_ownerEntity;

        /// <summary>
        /// the owner action
        /// </summary>
        private VE_Action m_ownerAction;

        /// <summary>
        /// Enity name of the owner entity
        /// </summary>
        public string OwnerName
        {
            // Set directly by the string-owner constructors. Otherwise it is filled from the owner
            // only when a warning is about to be issued.
            get;
            private set;
        }
        /// <summary>
        /// Entities referring to the attribute that pointed to the target
        /// </summary>
        public List<VE_EntityAttribute> LinkedEntityAttributes = new List<VE_EntityAttribute>();

        /// <summary>
        /// Contruct New Referrence.Called by the Generated entity class.
        /// </summary>
        /// <param name="ownername">Owner's Full Name</param>
        /// <param name="referenceName">C# Name of reference variable</param>
        /// <param name="selector">Func to set the target based on a criteria </param>
        public VE_Reference(string ownername,  string referenceName, Func<T> selector)
        {
            // This constructor leaves the owner entity null, so the getter never issues a
            // null-reference warning for this reference.
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
        }
        /// <summary>
        /// Construct New Reference.
        /// </summary>
        /// <param name="ownerEntity">Owner Entity</param>
        /// <param name="referenceName">C# Name of reference variable</param>
        /// <param name="selector">Func to set the target based on a criteria </param>
        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector)
        {
            // Only constructors that take an owner entity can lead to a null-reference warning,
            // because the warning block requires m_ownerEntity.
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
        }

        /// <summary>
        /// Construct New Reference.
        /// </summary>
        /// <param name="ownerAction">Owner Action</param>
        /// <param name="referenceName">C# Name of reference variable</param>
        /// <param name="selector">Func to set the target based on a criteria </param>
        public VE_Reference(VE_Action ownerAction, string referenceName, Func<T> selector)
        {
            // The owner entity stays null here, so an unresolved target is returned silently with
            // no warning.
            m_ownerAction = ownerAction;
            Name = referenceName;
            m_selector = selector;
        }

        /// <summary>
        /// //Construct New Reference with QNamer then UID returned doing a RuntimeSpecific Func selector/gui ref
        /// </summary>
        /// <param name="ownername">enityname used at the outgoing account typically</param>
        /// <param name="referenceName">c# name of variable</param>
        /// <param name="selector">func to look up entity if run is not complete</param>
        /// <param name="getUID">given uid to find primary key/ true entity in run data structure</param>
        public VE_Reference(string ownername, string referenceName, Func<T> selector,Func<uint> getUID)
        {
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
            m_getUID = getUID;
        }

        /// <summary>
        /// //Construct New Reference with OwnerEntity Value then UID returned doing a RuntimeSpecific Func selector,gui stage reference
        /// </summary>
        /// <param name="ownerEntity">Name of Source Entity, if it's null this is a model reference</param>
        /// <param name="referenceName">c# name of variable</param>
        /// <param name="selector">func to look up entity if run is not complete</param>
        /// <param name="getUID">given uid to find primary key/ true entity in run data structure</param>
        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector, Func<uint> getUID)
        {
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
            m_getUID = getUID;
        }
        
        /// <summary>
        /// //Construct New Reference with Action, then UID returned doing a RuntimeSpecific Func selector,gui stage OwnerAction
        /// </summary>
        /// <param name="ownerAction">Owner Action</param>
        /// <param name="referenceName">c# name of variable</param>
        /// <param name="selector">func to look up entity if run is not complete</param>
        /// <param name="getUID">given uid to find primary key/ true entity in run data structure</param>
        public VE_Reference(VE_Action ownerAction, string referenceName, Func<T> selector,  Func<uint> getUID)
        {
            m_ownerAction = ownerAction;
            Name = referenceName;
            m_selector = selector;
            m_getUID = getUID;
        }

        /// <summary>
        /// //Construct New Reference with subscollection if can't find correct element sent off to a new subcollection/runtime stage specific method
        /// </summary>
        /// <param name="ownername">entityname used as if this is an outgoing account</param>
        /// <param name="referenceName">c# name variable</param>
        /// <param name="selector">func to look up entity if run is not complete</param>
        /// <param name="newSubCollection">function to invoke to create new portion of the collection to have the reference point to</param>
        public VE_Reference(string ownername, string referenceName, Func<T> selector, Func<T> newSubCollection)
        {
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
            m_newSubCollection = newSubCollection;
        }
        
        /// <summary>
        /// //Construct New Reference with subscollection ownerentity argument
        /// </summary>
        /// <param name="ownerEntity">entityname used as if this is an outgoing account</param>
        /// <param name="referenceName">c# name variable</param>
        /// <param name="selector">func to look up entity if run is not complete</param>
        /// <param name="newSubCollection">function to invoke to create new portion of the collection to have the reference point to</param>
        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector, Func<T> newSubCollection)
        {
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
            m_newSubCollection = newSubCollection;
        }

        /// <summary>
        /// /Construct New Reference with subscollection Action argument
        /// </summary>
        /// <param name="ownerAction">Owner Action</param>
        /// <param name="referenceName">c# name variable</param>
        /// <param name="selector">to look up entity if run is not complete</param>
        /// <param name="newSubCollection">function to invoke to create new portion of the collection to have the reference point to</param>
        public VE_Reference(VE_Action ownerAction, string referenceName, Func<T> selector, Func<T> newSubCollection)
        {
            m_ownerAction = ownerAction;
            Name = referenceName;
            m_selector = selector;
            m_newSubCollection = newSubCollection;
        }


        /// <summary>
        /// Sets the referred-to-entity back to null
        /// </summary>
        public void Reset()
        {
            // Clears only the cached target. warninggiven stays set, so one reference warns at
            // most once for its whole lifetime.
            TargetEntity = null;            
        }

        /// <summary>
        /// Does it exist
        /// </summary>
        public bool Exists { get { return TargetEntity != null; } }

        
        /// <summary>
        /// This is where most the work goes on with selecting what entity the reference is pointing to.
        /// The selecting is based on func
        /// we apply some addition logic to cover special cases we will run into when using
        /// other runtime stages and needing to fill out a full collection from start to finish, before
        /// selecting the elements.  Those specifc cases are given in this getter function in addition
        /// to the general Func selector sent to the constructor.
        /// </summary>
        public T referredtoentity
        {
            get
            {
                // Resolution is lazy and cached. Once a target is found, the selector is not
                // called again until Reset or the setter puts null back.
                if (TargetEntity == null)
                {
                    // Any exception from the selector is swallowed and treated as no target, so
                    // the fallback and the warning path still run.
                    try
                    {
                        TargetEntity = m_selector();
                    }
                    catch(Exception)
                    {
                        
                    }
                    
                    //In case the target doesn't work out from this stage do somethingelse with the optional 
                    //arguments provided

                    if (TargetEntity == null && m_newSubCollection != null)
                    {
                        // The fallback runs only when the selector returned null or threw. Its
                        // result is cached like a normal target.
                        TargetEntity = m_newSubCollection();
                    }

                    // A warning needs all of these: still unresolved, not warned before, an owner
                    // entity, and an owner that is not in the middle of its create action.
                    if (TargetEntity == null  && !warninggiven && m_ownerEntity != null && !m_ownerEntity.CreateActionIsOngoing)
                    {
                        // I'm going to infer this as a null reference warning then!!!

                        RuntimeModel model = m_ownerEntity?.MyRuntimeModel;
                        // Outside initial load a null target is returned without a warning.
                        // warninggiven also stays false, so a later miss during initial load can
                        // still warn.
                        if (model != null && model.RTModel_InitialLoad) //will only do this if we are in initial load stage.
                        {
                            //This is my best guess for the line to be reported in the warning
                            if (string.IsNullOrEmpty(OwnerName))
                            {
                                if(m_ownerEntity != null)
                                {
                                    OwnerName = m_ownerEntity.FullyQualifiedName;
                                }
                                else if(m_ownerAction != null)
                                {
                                    OwnerName = m_ownerAction.Name;
                                }
                            }
                            
                            try
                            {
                                // Stays 0 when no UID func was supplied, and the warning then
                                // names whatever UID 0 maps to.
                                uint entityUID = 0;
                                if (m_getUID != null)
                                {
                                    entityUID = m_getUID();
                                }

                                // If building this message throws (the UID func or the name
                                // lookup), the catch below reports the exception message instead.
                                // It still marks the warning as given.
                                string warning = "Null reference " + Name +  "  in " + OwnerName + " using \"" + model.MyUIDManager.UIDName(entityUID) + "\". This may cause other errors and warnings.";
                                model.AddWarning(warning, this,m_ownerEntity.GetEntityTypeName() + "." +Name);
                                warninggiven = true;
                            }
                            catch(Exception error)
                            {
                                string warning = " Null reference " + Name +  " in " + OwnerName + " Exception message:  \"" + error.Message + "\". This may cause other errors and warnings.";
                                model.AddWarning(warning, this, m_ownerEntity.GetEntityTypeName() + "." + Name);
                                warninggiven = true;
                            }
                        }
                    }
                }
                // May still be null after every resolution step, so callers must handle a null
                // target.
                return TargetEntity;
            }
            set
            {
                // Assigning null re-arms lazy resolution, and the next get calls the selector
                // again.
                TargetEntity = value;
            }
        }


        /// <summary>
        /// This is a confirmation whether the referred-to-entity exists or not
        /// </summary>
        public T CheckEntity
        {
            get
            {
                if (TargetEntity == null)
                {
                    // Unlike referredtoentity, this path has no try, no fallback and no warning,
                    // so exceptions from the selector reach the caller.
                    TargetEntity = m_selector();
                }
                return TargetEntity;
            }
        }

        /// <summary>
        /// Add a linked Attribute of entity EntityType 
        /// </summary>
        /// <param name="attribute"></param>
        public bool AddReferencedAttribute(VE_EntityAttribute attribute)
        {
            // Duplicates are detected with ==. This is a linear scan, so each add costs O(n) in
            // the number of linked attributes.
            foreach (VE_EntityAttribute att in LinkedEntityAttributes)
            {
                if (att == attribute)
                    return false;
            }
            LinkedEntityAttributes.Add(attribute);
            return true;
        }


        /// <summary>
        /// Indicates whether the referred to entity is null
        /// </summary>
        public double IsNull
        {
            get
            {
                // Returns 1 or 0 as a double so it can be used in numeric expressions. It reads
                // the cached field only and never triggers resolution.
                return TargetEntity == null ? 1 : 0;
            }
        }

        /// <summary>
        /// Has a warning been given about not resolving the reference yet
        /// </summary>
        private bool warninggiven = false;
    }
}
