/// <summary>
/// Where a LiveEventBase stands in its flow (LiveEventDispatcher.FlowState).
/// </summary>
public enum LiveEventFlowState
{
    /// <summary>
    /// NONE is first, so an uninitialized field reads as NONE.
    /// </summary>
    NONE,
    TEASING,
    ACTIVE,
    ENDED,
    OFFLINE,
    DISABLED
}
