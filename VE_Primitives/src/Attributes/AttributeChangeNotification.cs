/*
 * Declares a bool-returning callback for an attribute and a string value.
 */
namespace VE_Primitives.Attributes
{
    using VE_Primitives.Variables;


    public delegate bool AttributeChangeNotification(VE_EntityAttribute attr, string value);
}
