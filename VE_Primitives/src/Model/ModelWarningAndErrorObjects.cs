/*
 * Delegate signatures for handlers that receive a single model runtime error or warning.
 */
using VE_Primitives.Entity;

namespace VE_Primitives.Model
{
    public delegate void ModelErrorEvent(VModelRuntimeError ime);

    public delegate void ModelWarningEvent(VModelRuntimeError imw);
}
