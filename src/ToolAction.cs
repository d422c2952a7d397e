/// <summary>
/// Pairs a trigger block type and trigger kind with a callback. Process returns false when no
/// callback is set, and otherwise the callback's result; the callback may change the data passed by
/// reference.
/// </summary>
public struct ToolAction
{
	public string triggerBlockType;
	public TriggerType triggerType;
	public OnTriggerDelegate onTrigger;
	public bool Process(ref ToolActionData data)
	{
		return onTrigger != null && onTrigger(ref data);
	}
	public enum TriggerType
	{
		Anything,
		HitType,
		SelectedType
	}
	public delegate bool OnTriggerDelegate(ref ToolActionData data);
}
