/*
 * Wraps a literal string as an index into the runtime model's string manager. The index is
 * resolved once in the constructor and again on each assignment.
 */
using VE_Primitives.Model;

namespace VE_Primitives.Attributes
{
    public class VE_LiteralValue
    {
        private RuntimeModel MyRuntimeModel;

        public int ValueIndex;

        public string CurrentValue
        {
            get { return MyRuntimeModel.MyStringManager.UserVisibleText[ValueIndex]; } 
            set { ValueIndex = MyRuntimeModel.MyStringManager.GetStringIndex(value); }
        }

        /// <summary>
        /// Uses the same field and lookups as CurrentValue, so the two names are interchangeable.
        /// </summary>
        public string AttributeValue
        {
            get { return MyRuntimeModel.MyStringManager.UserVisibleText[ValueIndex]; }
            set { ValueIndex = MyRuntimeModel.MyStringManager.GetStringIndex(value); }
        }

        public VE_LiteralValue(RuntimeModel myRuntimeModel, string literalstring)
        {
            MyRuntimeModel = myRuntimeModel;
            ValueIndex = myRuntimeModel.MyStringManager.GetStringIndex(literalstring);
        }
    }
}
