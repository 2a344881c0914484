/*
 * Declares a class with no members, so instances carry no state.
 */
namespace VentityGlobals
{
    public class TableFunctionModes
    {
    }
}
