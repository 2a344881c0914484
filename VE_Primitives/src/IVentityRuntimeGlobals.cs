/*
 * Declares a factory that builds a RuntimeModel from a context, a parent task, identifying
 * details, time control and an optional random seed.
 */
using VE_Primitives.Model;
using VentityGlobals;
using System;

namespace VE_Primitives
{
    public interface IVentityRuntimeGlobals
    {
        RuntimeModel NewRuntimeModel(RuntimeContext runtimeContext, IRuntimeTaskBase parentTask, 
            string name, Version version, string owner, DateTime createdOrModified, 
            TimeControl timeControl, 
            int? randomSeed);
    }
}
