using TCX.Configuration;

namespace syleZa
{
    /// <summary>
    /// Contains a list of hotel parameter definitions needed by the application
    /// </summary>
    public static class ParameterDefinitions
    {
        /// <summary>
        /// The Pms ip used for identifying the Pms client by the hotel Service(3cx PMS protocol)
        /// </summary>
        public static ParameterObj tCXPMSIP = new ParameterObj("3CXPMSIP", "The Pms ip used for identifying the Pms client by the hotel Service(3cx PMS protocol)", ParameterType.String, string.Empty);

        /// <summary>
        /// Store the status of the dial codes for hotel application(maid code, minibar)1-enable, 0-disable
        /// </summary>
        public static ParameterObj EnDialCode = new ParameterObj("HOTELDIALCODEEN", "Store the status of the dial codes for hotel application(maid code, minibar)1-enable, 0-disable", ParameterType.String, string.Empty);

        /// <summary>
        /// Used for storing the hotel web server port. The port used by the internal hotel web server to listen for connections from external IVR
        /// </summary>
        public static ParameterObj HotelWebSrvPort = new ParameterObj("HOTELWEBSERVPATH", "Used for storing the hotel web server port. The port used by the internal hotel web server to listen for connections from external IVR", ParameterType.String, string.Empty);

        /// <summary>
        /// The dial codes used to dial the maid and minibar codes
        /// </summary>
        public static ParameterObj HotelAccessCode = new ParameterObj("HOTELACCESSCODE", "The dial codes used to dial the maid and minibar codes", ParameterType.String, string.Empty);

        /// <summary>
        /// The path to the hotel success media file. The media file for success dial codes
        /// </summary>
        public static ParameterObj HotelSuccFile = new ParameterObj("HOTELSUCCMEDIAFILE", "The path to the hotel success media file. The media file for success dial codes", ParameterType.String, string.Empty);

        /// <summary>
        /// The path to the hotel fail media file. The media file for wrong dial codes
        /// </summary>
        public static ParameterObj HotelFailFile = new ParameterObj("HOTELFAILEDMEDIAFILE", "The path to the hotel fail media file. The media file for wrong dial codes", ParameterType.String, string.Empty);

        /// <summary>
        /// Enable/Disable minibar codes for hotel application 1-enable, 0-disable
        /// </summary>
        public static ParameterObj UseMinibar = new ParameterObj("USEHOTELMINIBAR", "Enable/Disable minibar codes for hotel application 1-enable, 0-disable", ParameterType.String, string.Empty);

        /// <summary>
        /// The direction of the entered hotel minibar codes.(left to right, no of items - code or code to no of items)
        /// </summary>
        public static ParameterObj MinibarDirect = new ParameterObj("HOTELMINIBARDIRECTION", "The direction of the entered hotel minibar codes.(left to right, no of items - code or code to no of items)", ParameterType.String, string.Empty);

        /// <summary>
        /// The number of the hotel IVR (guest IVR) whose EXTERNALLINK points to the hotel web server
        /// </summary>
        public static ParameterObj HotelIvr = new ParameterObj("HOTELIVR", "The number of the hotel IVR (guest IVR) whose EXTERNALLINK points to the hotel web server", ParameterType.String, string.Empty);

        /// <summary>
        /// The number of the IVR that places the wake-up calls
        /// </summary>
        public static ParameterObj WakeupDR = new ParameterObj("WAKEUPDR", "The number of the IVR that places the wake-up calls", ParameterType.String, string.Empty);

        /// <summary>
        /// Changed (1 or 2) whenever the web UI saves other groups, so the service reloads them
        /// </summary>
        public static ParameterObj GroupChanged = new ParameterObj("GROUPCHANGED", "Changed (1 or 2) whenever the web UI saves other groups, so the service reloads them", ParameterType.String, string.Empty);
    }
}
