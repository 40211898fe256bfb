namespace syleZa
{
    /// <summary>
    /// The PMS protocols the service can speak; the "protocol" setting is parsed into it
    /// </summary>
    public enum SuppProtocols
    {
        None,
        TCXPMS,
        Fidelio,
        LodgicLink
    }
}
