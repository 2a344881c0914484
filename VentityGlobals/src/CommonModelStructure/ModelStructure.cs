using System;

namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    /// Kinds of item in the model tree. The first five are capsules; an Attribute is an item that
    /// lives inside a capsule.
    /// </summary>
    public enum ModelTreeNodeType { EntityType, Component, Collection, Action, Macro, Attribute }

    public static class ModelTreeNodeTypeMethods
    {
        /// <summary>
        /// True for the five capsule types, false for items such as attributes.
        /// </summary>
        public static bool IsACapsuleType(this ModelTreeNodeType nodeType)
        {
            return nodeType != ModelTreeNodeType.Attribute;
        }
    }

    /// <summary>
    /// Units a run configuration counts its time in. Month and Year step by calendar arithmetic;
    /// the others are fixed lengths.
    /// </summary>
    public enum UnitOfTime { Second, Minute, Hour, Day, Week, Month, Year }

    /// <summary>
    /// The run settings a TimeControl is built from.
    /// </summary>
    public interface IModelRunConfig
    {
        DateTime InitialCalendarTime { get; }
        DateTime FinalCalendarTime { get; }
        UnitOfTime UnitOfTime { get; }
        bool UsingCalendarTime { get; }
        double Timestep { get; }
    }

    public enum VErrorStatus { Warning, Severe, Fatal }
}
