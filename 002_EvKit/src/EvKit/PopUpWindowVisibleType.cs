namespace EvKit
{
	/// <summary>
	/// The events that decide whether the triggered popup window stays open.
	/// </summary>
	public enum PopUpWindowVisibleType
    {
        STREAMING_STOP,
    }
}
