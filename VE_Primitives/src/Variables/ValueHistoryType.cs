/*
 * Six value history kinds; with no explicit values, Constant is 0 and None is 5.
 */
using System;

using VE_Primitives.Entity;
using VE_Primitives.Model;

namespace VE_Primitives.Variables
{
    public enum ValueHistoryType
    {
        Constant,
        Interval,
        Range,
        Final,
        Data,
        None
    }
}
