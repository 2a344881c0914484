using System;
using System.Data;

namespace VentityLogger
{
    /// <summary>
    /// The action log's rows: one per invocation, in transaction order.
    /// </summary>
    public class ActionInvocationDataTable : DataTable
    {
        /// <summary>
        /// The table is named "ActionInvocation", and its ten columns are added in the order rows
        /// pass their values.
        /// </summary>
        public ActionInvocationDataTable() : base("ActionInvocation")
        {
            Columns.Add("Transaction", typeof(int));
            Columns.Add("TimeSlice", typeof(int));
            Columns.Add("ActionName", typeof(string));
            Columns.Add("ActionType", typeof(string));
            Columns.Add("ParentType", typeof(string));
            Columns.Add("ParentName", typeof(string));
            Columns.Add("InvokerType", typeof(string));
            Columns.Add("InvokerName", typeof(string));
            Columns.Add("Note", typeof(string));
            Columns.Add("Time", typeof(DateTime));
        }

        public void AddActionInvocationRow(int transaction, int timeSlice, string actionName, string actionType,
            string parentType, string parentName, string invokerType, string invokerName, string note, DateTime time)
        {
            // Rows.Add matches values to columns by position, so the parameter order must match
            // the column order above.
            Rows.Add(transaction, timeSlice, actionName, actionType, parentType, parentName, invokerType, invokerName, note, time);
        }
    }
}
