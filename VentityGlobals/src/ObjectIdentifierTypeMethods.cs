/*
 * Maps each ObjectIdentifierType value to one of five broad ObjectIdentifierCategory groups
 * (Function, Variable, ModelObjects, Collections, Other) through a single extension method, so
 * callers can write oit.ToCategory() and branch on the coarse group instead of on every individual
 * identifier type.
 */
namespace VentityGlobals
{
    public static class ObjectIdentifierTypeMethods
    {
        public static ObjectIdentifierCategory ToCategory(this ObjectIdentifierType oit)
        {
            ObjectIdentifierCategory category;

            // Each group of stacked case labels falls through to one shared assignment; any value
            // not named in a group lands in Other through the default branch, so a type left out
            // here is silently treated as Other rather than raising an error.
            switch (oit)
            {
                case ObjectIdentifierType.Logarithmic:
                case ObjectIdentifierType.Comparison:
                case ObjectIdentifierType.Numerical:
                case ObjectIdentifierType.NewFunction:
                case ObjectIdentifierType.Trigonometric:
                case ObjectIdentifierType.UnknownFunction:
                case ObjectIdentifierType.LookupFunction:
                case ObjectIdentifierType.FunctionAggregation:
                case ObjectIdentifierType.StringFunction:
                case ObjectIdentifierType.Random:
                // MACRO is grouped with the functions, alongside lookup and dynamic function
                // calls.
                case ObjectIdentifierType.MACRO:
                case ObjectIdentifierType.TimeFunction:
                case ObjectIdentifierType.DynamicFunction:
                case ObjectIdentifierType.LookupFunctionCall:
                    category = ObjectIdentifierCategory.Function;
                    break;

                case ObjectIdentifierType.Variable:
                case ObjectIdentifierType.ReferencedVariable:
                case ObjectIdentifierType.Reference:
                case ObjectIdentifierType.ModelVariable:
                case ObjectIdentifierType.ModelReferencedVariable:
                case ObjectIdentifierType.ModelReference:
                case ObjectIdentifierType.NewIdentifier:
                case ObjectIdentifierType.Constant:
                case ObjectIdentifierType.Attribute:
                case ObjectIdentifierType.ReferencedAttribute:
                    category = ObjectIdentifierCategory.Variable;
                    break;

                // Only Action and Entity count as model objects; Collection is placed with the
                // collections group below, not here.
                case ObjectIdentifierType.Action:
                case ObjectIdentifierType.Entity:
                    category = ObjectIdentifierCategory.ModelObjects;
                    break;

                // Conditional is grouped with the collection types rather than with the functions
                // or the variables.
                case ObjectIdentifierType.Conditional:
                case ObjectIdentifierType.Collection:
                case ObjectIdentifierType.ReferencedCollection:
                case ObjectIdentifierType.CollectionVariable:
                    category = ObjectIdentifierCategory.Collections;
                    break;

                default:
                    category = ObjectIdentifierCategory.Other;
                    break;
            }

            return category;
        }
    }
}
