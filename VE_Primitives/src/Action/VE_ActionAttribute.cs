/*
 * Holds a string value for an action attribute and lazily turns it into an index through the
 * runtime model's string manager. The index is cached until the value changes.
 */
namespace VE_Primitives.Action
{
    public class VE_ActionAttribute
    {
        private string m_CurrentValue;

        private VE_Primitives.Model.RuntimeModel MyRuntimeModel;

        public string CurrentValue
        {
            get { return m_CurrentValue; }
            set
            {
                m_CurrentValue = value;
                // Setting a new value discards the cached index (-1 means unresolved), so the next
                // ValueIndex read looks it up again.
                _valueindex = -1;
            }
        }

        public string AttributeValue
        {
            get { return m_CurrentValue; }
            set
            {
                m_CurrentValue = value;
                _valueindex = -1;
            }
        }

        private int _valueindex = -1;

        public VE_ActionAttribute(VE_Primitives.Model.RuntimeModel myRuntimeModel)
        {
            m_CurrentValue = string.Empty;
            MyRuntimeModel = myRuntimeModel;
        }

        public int ValueIndex
        {
            get
            {
                // The lookup runs only on the first read after a change; e.g. setting "slow" and
                // then reading twice calls GetStringIndex once.
                if (_valueindex < 0)
                {
                    _valueindex = MyRuntimeModel.MyStringManager.GetStringIndex(m_CurrentValue);
                }
                return _valueindex;
            }
        }
    }
}
