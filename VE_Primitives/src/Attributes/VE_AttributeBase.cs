using System;
using System.Collections.Generic;
using VE_Primitives.Entity;
using VE_Primitives.Model;
using VE_Primitives.Variables;
using VentityGlobals;

namespace VE_Primitives.Attributes
{
    /// <summary>
    /// Base class for all attributes, whether of agents or other entities.
    /// </summary>
    public class VE_AttributeBase
    {
        /// <summary>
        /// the generated c# functions, that initialize all attribute values, are only initialized upon
        /// </summary>
        public Func<bool> ResetReferencesGenCode;

        /// <summary>
        /// A null resetFunction is allowed; PerformReferenceReset then does nothing.
        /// </summary>
        public VE_AttributeBase(Func<bool> resetFunction)
        {
            ResetReferencesGenCode = resetFunction;
        }

        public void PerformReferenceReset()
        {
            if (ResetReferencesGenCode != null)
            {
                ResetReferencesGenCode.Invoke();
            }
        }
    }

    /// <summary>
    /// From vensim : 
    /// The 'Attributes' or 'properties' keyword declares those
    /// variables that describe an agent, they are used
    /// for qualifying more complex selections, for instance
    /// the selection of a neighbor for sending a message.
    /// Attributes are constant, over the lifetime of the 
    /// agent.
    /// </summary>
    public class VE_EntityAttribute : VE_AttributeBase, IComparable<VE_EntityAttribute>
    {
        /// <summary>
        /// int (index) that points to the current value of this attribute.
        /// </summary>
        public int ValueIndex = -1; // start out this way

        public ValueLog MyValueLog { get; set; }

        /// <summary>
        /// must be a lambda expression.
        /// Seems to have a bug when initialized as:  Func(()=>"blah");  Must be:  Func((Func<string>)() =>"blah");
        /// ie. don't want a call to itself, call thru func<>.
        /// </summary>
        /// 
        public Func<string> InitialValue { get; set; }

        public int AttributeIndex { get; set; }

        public VE_EntityTypeBase Owner { get; private set; }

        public string Name { get; set; }

        public List<IReferenceReset> ResetsNeeded;

        public RuntimeModel MyRuntimeModel { get; set; }

        public VentityGlobals.StringManager MyStringManager;

        private bool hasbeeninitialized = false;
        /// <summary>
        /// After more than 10 attempts that leave the value at index 0, InitialValue is no longer
        /// called.
        /// </summary>
        int initialcounter = 0;

        /// <summary>
        /// CurrentValue does the following:
        /// 1. If we haven't previously set it, it will attempt to set the value to the 
        /// initial value function, if one has been defined.
        /// 
        /// If we haven't previously set the value or done a first initial value evaluation, 
        /// we'll get what we've got here, an empty string to start with.
        /// 
        /// in vensim:
        /// 
        /// Attributes

        /// Predator
        ///     attributes
        ///         speed

        /// Prey
        ///     attributes
        ///         speed = "slow"
        ///                  ~ | fast
        ///     initial speed ~ Uniform("slow","fast")
        /// 
        /// 
        /// The 'Attributes' or 'properties' keyword declares those
        /// variables that describe an agent, they are used
        /// for qualifying more complex selections, for instance
        /// the selection of a neighbor for sending a message.
        /// 
        /// Attributes are constant, over the lifetime of the 
        /// agent.
        /// 
        /// initial speed ~ Uniform("slow","fast")   <== 'initial' identifies this a 
        /// value that will be used for the attribute.  Note that since the potential
        /// values are defined as a range, but the set value is a single value, we can infer that
        /// the user intended to say that each entity instance should get its speed 
        /// dependent upon asking an outside source for a value (a draw) for a range.
        /// 
        /// Here's the sim studio example:
        /// 
        /// // Characteristics of WBCs vary, e.g. they have different ranges for their movement speed
        /// // good way to implement different types of attributes
        /// 
        /// 
        /// WBCAttributeSet {
        ///     WhiteBloodCell [aType] {
        ///         attributes {
        ///             tagGiven: WBCTagGiven;
        ///         }

        ///     }
        /// 
        ///     WBCTagGiven {
        ///         attributes {
        ///             color: undefinedColor;
        ///         }
        ///     }
        /// }
        /// 
        /// </summary>
        /// 
        public virtual string CurrentValue
        {
            get
            {
                // Index 0 or less means no value is set yet, so each read retries InitialValue
                // until the counter limit.
                if (ValueIndex < 1)
                {
                    if (initialcounter > 10) { hasbeeninitialized = true;   }

                    ValueIndex = 0;

                    if (!hasbeeninitialized)
                    {
                        initialcounter++;
                        if (InitialValue != null)
                        {
                            try
                            {
                                // Exceptions are swallowed here, unlike in InitializeCurrentValue,
                                // which flags the owner.
                                var s = InitialValue();
                                if (!string.IsNullOrEmpty(s))
                                {
                                    ValueIndex = MyStringManager.GetStringIndex(s);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
                }
                return MyStringManager.UserVisibleText[ValueIndex];
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetCurrentValue(0); // the empty string becomes the 0 index initial value
                    return;
                }

                SetCurrentValue(MyStringManager.GetStringIndex(value));
            }
        }

        /// <summary>
        /// Same as the CurrentValue getter, but a successful call to InitialValue ends retries even
        /// when it returns empty, and a failure sets Owner.AttributeInitializationException.
        /// </summary>
        public virtual void InitializeCurrentValue()
        {
            if (ValueIndex < 1)
            {
                if (initialcounter > 10) { hasbeeninitialized = true; }

                ValueIndex = 0;

                if (!hasbeeninitialized)
                {
                    initialcounter++;
                    if (InitialValue != null)
                    {
                        string s;
                        try
                        {
                            s = InitialValue();
                            hasbeeninitialized = true;
                        }
                        catch (Exception)
                        {
                            s = string.Empty;
                            Owner.AttributeInitializationException = true;
                        }
                        if (!string.IsNullOrEmpty(s))
                        {
                            ValueIndex = MyStringManager.GetStringIndex(s);
                        }
                    }
                }
                MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
            }
        }

        public virtual string attributevalue
        {
            get { return AttributeValue;}
        }

        public virtual string AttributeValue
        {
            get
            {
                if (ValueIndex < 1)
                {
                    if (initialcounter > 10) { hasbeeninitialized = true; }

                    ValueIndex = 0;

                    if (!hasbeeninitialized)
                    {
                        initialcounter++;
                        if (InitialValue != null)
                        {
                            // Unlike CurrentValue, exceptions from InitialValue pass through to
                            // the caller.
                            var s = InitialValue();
                            if (!string.IsNullOrEmpty(s))
                            {
                                ValueIndex = MyStringManager.GetStringIndex(s);
                            }
                        }
                    }
                    MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);
                }
                return MyStringManager.UserVisibleText[ValueIndex];
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SetCurrentValue(0); // the empty string becomes the 0 index initial value
                    return;
                }

                SetCurrentValue(MyStringManager.GetStringIndex(value));
            }
        }

        public virtual void ResetReference()
        {
        }


        /// <summary>
        /// MyRuntimeModel is still null while the constructor runs, so MyStringManager is always
        /// null here; Owner and MyValueLog also stay unset.
        /// </summary>
        public VE_EntityAttribute(int attributeIndex, string attributename) : base(null)
        {
            AttributeIndex = attributeIndex;
            Name = attributename;
            MyStringManager = MyRuntimeModel != null ? MyRuntimeModel.MyStringManager : null;
        }

        public VE_EntityAttribute(int attributeindex, string attributename,Func<bool> resetreferencefunction)
            : base(resetreferencefunction)
        {
            AttributeIndex = attributeindex;
            Name = attributename;
            MyStringManager = MyRuntimeModel != null ? MyRuntimeModel.MyStringManager : null;
        }

        public VE_EntityAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename,Func<string> initialvalue) : base(null)
        {
            Owner = owner;
            MyRuntimeModel = owner.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
            AttributeIndex = attributeIndex;
            Name = attributename;
            InitialValue = initialvalue;
            if (attributeIndex >= 0)
            {
                // Writes into the owner's AttributeValueLogs slot, so that array must already have
                // room for attributeIndex.
                MyValueLog = owner.AttributeValueLogs[attributeIndex] = new ValueLog(this);
            }
        }

        public VE_EntityAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename, Func<string> initialvalue,Func<bool> resetreferencefunction) : base(resetreferencefunction)
        {
            Owner = owner;
            MyRuntimeModel = owner.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
            AttributeIndex = attributeIndex;
            Name = attributename;
            InitialValue = initialvalue;
            if (attributeIndex >= 0)
            {
                MyValueLog = owner.AttributeValueLogs[attributeIndex] = new ValueLog(this);
            }
        }

        public virtual string BaseTypeName()
        {
            return "";
        }

        public int CompareTo(VE_EntityAttribute other)
        {
            // Ordering ignores case, so names differing only in case sort as equal.
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// this method assumes that prereqs are out of convenience
        /// </summary>
        /// <param name="valueindex"></param>
        public virtual void SetCurrentValue(int valueindex)
        {
            // Setting an unchanged index does nothing, not even a log update.
            if (ValueIndex != valueindex)
            {
                // The owner leaves its sub collections before the change and rejoins after it, so
                // membership tracks the new value.
                if (Owner.IsActive && ValueIndex >= 0)
                {
                    Owner.RemoveFromSubCollections();
                }
                ValueIndex = valueindex;
                MyValueLog.Update(ValueIndex, MyRuntimeModel.RTModel_CurrentTimeSlice);

                ResetReference();

                if (Owner.IsActive)
                {
                    Owner.AddToSubCollections();
                    if (Owner.MyRuntimeModel.RTModel_InitialLoad)
                    {
                        Owner.ResetReferences();
                        PerformReferenceReset();
                    }
                }
            }

        }

        public bool NoResetRequired()
        {
            return true;
        }

        public void AddToResetList(IReferenceReset vref)
        {
            if (ResetsNeeded == null)
            {
                ResetsNeeded = new List<IReferenceReset>();
            }
            ResetsNeeded.Add(vref);
        }

        public override string ToString()
        {
            // Reading CurrentValue here can run InitialValue and log a value.
            return string.Format("Attribute {0}={1}, unconstrained.", Name, CurrentValue);
        }
    }
}
