using VentityGlobals.CommonModelStructure;

namespace VentityModel
{
    /// <summary>
    /// Base of the errors and warnings a model reports.
    /// </summary>
    public abstract class VModelError
    {
        protected VModelError(VErrorStatus severity)
        {
        }

        public abstract string SourceDescription { get; }
        public abstract string ErrorDescription { get; }
    }

    /// <summary>
    /// The model definition of the program that runs a model: it keeps the errors and warnings
    /// and finds variables by qualified name.
    /// </summary>
    public interface IModelDefinition
    {
        IErrorKeeper ErrorKeeper { get; }
        object GetVariableUsingQualifiedName(string qualifiedName);
    }

    public interface IErrorKeeper
    {
        void Add(VModelError error);
        /// <summary>
        /// Counts a warning past the ones kept; RuntimeModel passes null.
        /// </summary>
        void CountExtraWarning(VModelError error);
    }
}

namespace VentityModel.Adapter
{
    /// <summary>
    /// Handed in by the program that runs a model, with its task.
    /// </summary>
    public interface IRuntimeAdapter { }

    /// <summary>
    /// The adapter side that RuntimeModel reports its errors and warnings to.
    /// </summary>
    public interface IModelStructure
    {
        VentityModel.IModelDefinition ModelDefinition { get; }
    }
}
