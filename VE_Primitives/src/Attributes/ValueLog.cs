/*
 * Records an attribute's value history as runs: each RLLValue marks the time slice from which a
 * value holds until the next run starts. Update appends a run only when the index changes at a new
 * slice, or overwrites the run begun in the current slice. Values expands the runs back into one
 * value per slice.
 */
using System.Collections.Generic;
namespace VE_Primitives.Attributes
{
    public class ValueLog
    {
        public string AttributeName { get; set; }

        public HashSet<string> DistinctValues = new HashSet<string>();

        public int NumberOfValues {     get; set;}

        private List<RLLValue> m_values;

        private RLLValue m_currentValue;

        private int m_slots;

        private VE_EntityAttribute m_attribute;

        private VentityGlobals.StringManager MyStringManager;

        public ValueLog(VE_EntityAttribute attr) : this()
        {
            m_attribute = attr;
            // Sets the slot count to two more than the model's time slice count. With the first
            // run at slice 0, Values yields exactly this many entries.
            m_slots = m_attribute.Owner.MyRuntimeModel.RTModel_NumberOfTimeSlices+2;
            AttributeName = attr.Name;
            MyStringManager = m_attribute.Owner.MyRuntimeModel.MyStringManager;
        }

        public ValueLog()
        {
            m_values = new List<RLLValue>();
            // The initial run has value index 0 and empty text, so a later Update with index 0
            // adds no run.
            m_currentValue = new RLLValue() { startingTimeSlice = 0, attributeValue = string.Empty };
            m_values.Add(m_currentValue);
            NumberOfValues = 1;
        }

        public IEnumerable<string> Values
        {
            get
            {
                var ndx = 0;
                // A temporary sentinel at m_slots ends the last run; it is removed when the
                // enumeration ends, also when a caller stops early.
                m_values.Add(new RLLValue() {attributeValue = string.Empty, startingTimeSlice = m_slots});
                RLLValue cursor;
                RLLValue next;
                try
                {
                    do
                    {
                        cursor = m_values[ndx++];
                        next = m_values[ndx];
                        // Repeats each run's value once per slice up to the next run's start; e.g.
                        // runs at 0 "a" and 3 "b" with 5 slots yield a, a, a, b, b.
                        for (var current = cursor.startingTimeSlice; current < next.startingTimeSlice; current++)
                        {
                            yield return cursor.attributeValue;
                        }
                    } while (next.startingTimeSlice < m_slots);
                }
                finally
                {
                    m_values.RemoveAt(m_values.Count - 1);
                }
            }
        }


        public List<RLLValue> RLLValues
        {
            get { return m_values; }

            set { m_values = value; }
        }

        public int Slots
        {
            get { return m_slots; }

            set { m_slots = value; }
        }

        internal void Update(int valueindex, int currentTimeSlice)
        {
            try {
                // A second update in the same slice overwrites that slice's run instead of adding
                // one, so only the slice's last value is kept. Empty text is not added to
                // DistinctValues on this path.
                if (m_currentValue.startingTimeSlice == currentTimeSlice)
                {
                    m_currentValue.valueIndex= valueindex;
                    m_currentValue.attributeValue = MyStringManager.UserVisibleText[valueindex];
                    if (!string.IsNullOrEmpty(m_currentValue.attributeValue))
                    {
                        DistinctValues.Add(m_currentValue.attributeValue);
                    }
                }
                else if(m_currentValue.valueIndex != valueindex)
                {
                    m_currentValue= new RLLValue() { attributeValue = MyStringManager.UserVisibleText[valueindex], startingTimeSlice = currentTimeSlice,valueIndex = valueindex };
                    m_values.Add(m_currentValue);
                    DistinctValues.Add(m_currentValue.attributeValue);
                    // NumberOfValues counts runs, including the initial one.
                    NumberOfValues++;
                }
            }
            catch (System.Exception) { }

        }


        public void ResetDistinct()
        {
            // Rebuilds the set from every run, so unlike Update it can include the empty text of
            // the initial run.
            DistinctValues = new HashSet<string>();
            foreach (var rv in RLLValues)
            {
                DistinctValues.Add(rv.attributeValue);
            }
        }

        public class RLLValue
        {
            public string attributeValue;

            public int startingTimeSlice;

            public int valueIndex;

        }
    }
}
