/*
 * Runtime model errors carry a severity, a message and the object that raised them, and report
 * their source as "Runtime". They are gathered in a collection that keeps its own count alongside
 * the list.
 */
using System.Collections.Generic;
using VentityGlobals.CommonModelStructure;
using VentityModel;

namespace VE_Primitives
{
    public class VModelRuntimeError : VModelError
    {
        public object SourceObject { get; private set; }

        private string _errorDescription;

        public VModelRuntimeError
            (VErrorStatus severity, string errorMessage, object sourceObj) : base(severity)
        {
            _errorDescription = errorMessage;
            SourceObject = sourceObj;
        }

        public override string SourceDescription
        {
            get { return "Runtime"; }
        }

        public override string ErrorDescription
        {
            get { return this._errorDescription; }
        }

    }

    public class VModelRunTimeErrorCollection
    {
        /// <summary>
        /// Only Add increments this, so items appended straight to ErrorsOrWarnings are not
        /// counted.
        /// </summary>
        public int Count { get; private set; }

        public List<VModelRuntimeError> ErrorsOrWarnings = new List<VModelRuntimeError>();

        public VModelRunTimeErrorCollection()
        {
        }

        public bool Add(VModelRuntimeError vError)
        {
            this.ErrorsOrWarnings.Add(vError);
            this.Count++;
            // Every call returns true.
            return true;
        }
    }
}
