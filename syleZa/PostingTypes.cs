namespace syleZa
{
    /// <summary>
    /// The kind of a posting sent to the PMS, found again by its sequence number
    /// </summary>
    public enum PostingTypes
    {
        Unknown,
        Minibar,
        CallCharge
    }
}
