/*
 * Defines comparers for doubles that never report equality, and an action type with nested value
 * holders for flows, auxiliaries, attributes and variables. Flow and Auxiliary extend Expression,
 * which stores an optional Func<double>. Expression caches the latest result of that function in
 * CurrentValue when Recompute is called.
 */
using System;
using System.Collections.Generic;


namespace VE_Primitives.Action
{
    public class DoubleCompareWithEqualASCEND : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            // Returns 1 for equal values too, so ties are never reported as equal; e.g. Compare(2,
            // 2) is 1 while Compare(1, 2) is -1.
            if (x >= y) return 1;
            return -1;
        }
    }

    public class DoubleCompareWithEqualDESCEND : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            // Mirror of the ascending comparer: Compare(1, 2) is 1 and Compare(2, 2) is -1, so
            // larger values come first and ties never yield 0.
            if (x < y) return 1;
            return -1;
        }
    }

    public class DoubleCompareWithEqualASCEND_NG : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            // Non-generic form of the ascending comparer; both arguments are unboxed to double, so
            // any other boxed type throws on the cast.
            if ((double)x >= (double)y) return 1;
            return -1;
        }
    }

    public class VE_Action
    {
        private string m_name;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public VE_Action(string actionname)
        {
            Name = actionname;
        }

        public class Flow : Expression
        {
            public Flow() : base(null)
            {
            }

            public Flow(Func<double> func)
                : base(func)
            {
            }
            public Func<double> MyFunc { get; set; }
        }

        public class Auxiliary : Expression
        {
            public Auxiliary(Func<double> func) : base(func)
            {
            }

            public Auxiliary()
            {

            }

        }

        public class Attribute
        {
            public string CurrentValue { get; set; }

            public string currentvalue
            {
                get { return CurrentValue; }
            }

            public Attribute()
            {

            }
            }

        public class Variable
        {
            protected double m_howMuch;

            public double CurrentValue
            {
                get { return m_howMuch; }
                set { m_howMuch = value; }
            }

            public Variable()
            {
                
            }

        }

        public class Expression
        {
            private Func<double> m_func;

            private double m_currentValue;

            public Expression(Func<double> func)
            {
                m_func = func;
            }

            public Expression()
            {
                m_func = null;
            }

            /// <summary>
            /// CurrentValue and currentValue read and write the same field, so either spelling sees
            /// the other's writes.
            /// </summary>
            public double CurrentValue
            {
                get { return m_currentValue; }
                set { m_currentValue = value; }
            }

            public double currentValue
            {
                get { return m_currentValue; }
                set { m_currentValue = value; }
            }


            public void Recompute()
            {
                // Replaces the cached value with the function's result; the value otherwise
                // changes only by direct assignment.
                m_currentValue = m_func();
            }

        }

    }
}
