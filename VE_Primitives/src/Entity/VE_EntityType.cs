using VE_Primitives.Model;

namespace VE_Primitives.Entity
{
    /// <summary>
    /// Type T refers to the entity type, which must be the generated
    /// code for that entity type.  This becomes the precise type of this
    /// generic entity.
    /// </summary>
    public abstract class VE_EntityType<T> : VE_EntityTypeBase where T : VE_EntityTypeBase
    {
        public VE_EntityType(IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string entityName)
            : base(myRuntimeModel, parent, entityName)
        {
        }

        /// <summary>
        /// The IsActive check makes repeated calls harmless; deregistration and removal from sub
        /// collections happen only once.
        /// </summary>
        public override void Deactivate()
        {
            if (IsActive)
            {
                IsActive = false;

                // Clears IsActive before the model and the sub collections are told, so code they
                // run sees the entity as inactive.
                MyRuntimeModel.Deactivate<VE_EntityType<T>>(this);

                RemoveFromSubCollections();
            }
        }
    }
}
