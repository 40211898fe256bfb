namespace telvoTia
{
    /// <summary>
    /// The rooms a RoomsCtrl lists. All (RoomsCtrl) and AllRooms (the pages) are one value.
    /// </summary>
    public enum NodeType
    {
        All,
        AllRooms = All,
        EmptyRooms,
        OccupiedRooms,
        WakeUpCalls
    }

    /// <summary>
    /// What happened to an extension the rooms list shows
    /// </summary>
    public enum EventType
    {
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// How a dialled minibar code is read; the service reads these names in HOTELMINIBARDIRECTION
    /// </summary>
    public enum MinibarDirection
    {
        NumofItemsToCode,
        CodeToNumofItems
    }
}
