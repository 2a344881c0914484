/*
 * Records an audit trail of action invocations as rows in an ActionInvocationDataTable, numbered
 * by a running transaction counter. The constructor seeds a "Start" row at time slice 0. Each
 * later call adds a row with the model's current time slice, the parent's and invoker's type names
 * and names, and the wall-clock time. The inactive variant differs only by writing "Inactive
 * Parent Entity" into the remark column.
 */
using VentityLogger;
using VE_Primitives.Entity;
using VE_Primitives.Model;

namespace VE_Primitives.VLogger
{
public class VE_ActionLog
{
	public int TransactionNumber;
	public VentityLogger.ActionInvocationDataTable ActionDataTable;

	public VE_ActionLog()
	{
		TransactionNumber = 0;
		ActionDataTable = new ActionInvocationDataTable();
		// The post-increment gives the Start row number 0, so the first logged invocation gets 1.
		ActionDataTable.
			AddActionInvocationRow(TransactionNumber++, 0, "Start", "", "", "", "", "", "", System.DateTime.Now);
	}

	public void AddInvocation(RuntimeModel runtimeModel, VE_EntityTypeBase parent, VE_EntityTypeBase invoker,
		string actionName, string actionType)
	{
		ActionDataTable.
			AddActionInvocationRow(TransactionNumber++, runtimeModel.RTModel_CurrentTimeSlice,
				                       actionName, actionType, parent.GetEntityTypeName(), parent.Name, invoker.GetEntityTypeName(), invoker.Name, "",
				                       System.DateTime.Now);
	}

	public void AddInActiveInvocation(RuntimeModel runtimeModel, VE_EntityTypeBase parent, VE_EntityTypeBase invoker,
		string actionName, string actionType)
	{
		ActionDataTable.
			AddActionInvocationRow(TransactionNumber++, runtimeModel.RTModel_CurrentTimeSlice,
				                       actionName, actionType, parent.GetEntityTypeName(), parent.Name, invoker.GetEntityTypeName(), invoker.Name, "Inactive Parent Entity",
				                       System.DateTime.Now);
	}
}
}
