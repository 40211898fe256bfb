namespace syleZa
{
    /// <summary>
    /// The function of a message received over the TCXPMS protocol
    /// </summary>
    public enum FctType
    {
        CheckIn,
        CheckOut,
        DND,
        MessWaiting,
        Name,
        SetName = Name,
        Name4,
        ChangeName = Name4,
        WakeUp,
        CallRestr
    }
}
