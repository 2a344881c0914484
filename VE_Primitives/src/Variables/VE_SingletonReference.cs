using VE_Primitives.Entity;
using VE_Primitives.Model;


namespace VE_Primitives.Variables
{
    /// <summary>
    /// A utility class to hold a single instance of discrete runtime entity
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class VE_SingletonReference<T> where T: VE_EntityTypeBase
    {
        /// <summary>
        /// The same object is always returned by the getter
        /// </summary>        
        public T TargetEntity;

        /// <summary>
        /// Must be non-null before the first get, because the getter dereferences it without a
        /// check.
        /// </summary>
        public RuntimeModel MyRuntimeModel;

        private bool warninggiven;

        //Only wanted the constructor and a getter

        /// <summary>
        /// Constructor for the VE_singleton refererence<typeparamref name="T" > </typeparamref>  type
        /// </summary>
        /// <param name="myRuntimeModel"> To have a handle to have function call to show warnings and to access model stuff like strings ent retc.</param>
        public VE_SingletonReference(RuntimeModel myRuntimeModel)
        {
            MyRuntimeModel = myRuntimeModel;
        }

        /// <summary>
        /// The reference to the entity
        /// </summary>
        public T referredtoentity
        {
            get
            {
                if (TargetEntity == null)
                {
                    System.Type t = typeof(T);

                    // The as cast yields null if the stored singleton is not a T. A null result is
                    // not cached, so every get retries the lookup.
                    TargetEntity = MyRuntimeModel.GetSingleton(t) as T; //if this is somehow wrong we will get a null

                    // The warning is given once, as VE_Reference gives its null-reference warning.
                    if (TargetEntity == null && !warninggiven)
                    {
                        string warning = string.Format("Note - the value of the referred-to-reference of {0} is null. This may be a contributing factor to other errors and warnings.", t);
                        MyRuntimeModel.AddWarning(warning, this);
                        warninggiven = true;
                    }
                }
                return TargetEntity;
            }

        }

       
    }
}
