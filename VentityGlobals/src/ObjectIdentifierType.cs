namespace VentityGlobals
{
    /// <summary>
    /// What an identifier in a model expression stands for. The ci members tag the runtime
    /// functions.
    /// </summary>
    public enum ObjectIdentifierType
    {
        /// <summary>
        /// Unknown is the first member, so an unset field or default(ObjectIdentifierType) reads as
        /// Unknown.
        /// </summary>
        Unknown,
        Logarithmic,
        Comparison,
        Numerical,
        NewFunction,
        Trigonometric,
        UnknownFunction,
        LookupFunction,
        FunctionAggregation,
        StringFunction,
        Random,
        MACRO,
        TimeFunction,
        DynamicFunction,
        LookupFunctionCall,
        Variable,
        ReferencedVariable,
        Reference,
        ModelVariable,
        ModelReferencedVariable,
        ModelReference,
        NewIdentifier,
        Constant,
        Attribute,
        ReferencedAttribute,
        Action,
        Entity,
        Conditional,
        Collection,
        ReferencedCollection,
        CollectionVariable,
        TimeSeriesTime,
        ciFunction,
        ciVariable,
        ciConstant,
        ciSystemFunction,
        ciLookup,
        ciRandom,
        ciDelay,
        ciLookupResult,
        ciStringFunction
    }

    /// <summary>
    /// Function is the first member, so it is the value of an unset category.
    /// </summary>
    public enum ObjectIdentifierCategory { Function, Variable, ModelObjects, Collections, Other }

}
