using System;
using System.Collections.Generic;
using TCX.Configuration;

namespace syleZa
{
    /// <summary>
    /// Specifies the record type in a FIAS message
    /// </summary>
    static class FiasRecords
    {
        /// <summary>
        /// Message type GI
        /// </summary>
        public const string CheckIn = "GI";
        /// <summary>
        /// Message type GO
        /// </summary>
        public const string CheckOut = "GO";
        /// <summary>
        /// Message type GC
        /// </summary>
        public const string GuestChange = "GC";
        /// <summary>
        /// Message type WR
        /// </summary>
        public const string WakeupReq = "WR";
        /// <summary>
        /// Message type WC
        /// </summary>
        public const string WakeupClear = "WC";
        /// <summary>
        /// Message type WA
        /// </summary>
        public const string WakeupAns = "WA";
        /// <summary>
        /// Message type RE
        /// </summary>
        public const string RoomEqStat = "RE";
        /// <summary>
        /// Message type XC
        /// </summary>
        public const string RemoteCheckOut = "XC";
        /// <summary>
        /// Message type PS
        /// </summary>
        public const string PostSimple = "PS";
        /// <summary>
        /// Message type PA
        /// </summary>
        public const string PostAcc = "PA";
        /// <summary>
        /// Message type LS
        /// </summary>
        public const string LinkStart = "LS";
        /// <summary>
        /// Message type LE
        /// </summary>
        public const string LinkEnd = "LE";
        /// <summary>
        /// Message type LD
        /// </summary>
        public const string LinkDesc = "LD";
        /// <summary>
        /// Message type LR
        /// </summary>
        public const string LinkRecord = "LR";
        /// <summary>
        /// Message type LA
        /// </summary>
        public const string LinkAlive = "LA";
        /// <summary>
        /// Message type DR
        /// </summary>
        public const string DatabaseResyncRequest = "DR";
        /// <summary>
        /// Message type DS
        /// </summary>
        public const string DatabaseResyncStart = "DS";
        /// <summary>
        ///Message type DE
        /// </summary>
        public const string DatabaseResyncEnd = "DE";
        /// <summary>
        /// Supported messages list
        /// </summary>
        public static List<string> SuppMessages = new List<string>(new string[] { CheckIn, CheckOut,
            GuestChange,WakeupReq,WakeupClear,WakeupAns,RoomEqStat, RemoteCheckOut, LinkStart, LinkEnd, LinkAlive,PostSimple,PostAcc,
            DatabaseResyncRequest,DatabaseResyncStart,DatabaseResyncEnd});
    }

    /// <summary>
    /// Specifies the field types in a FIAS message
    /// </summary>
    static class FiasFields
    {
        /// <summary>
        ///Room number
        /// </summary>
        public static string RoomNO = "RN";
        /// <summary>
        ///Shared room indicator
        /// </summary>
        public static string ShareFlag = "GS";
        /// <summary>
        ///Guest serial number
        /// </summary>
        public static string GuestNumber = "G#";
        /// <summary>
        ///Guest name
        /// </summary>
        public static string FirstName = "GF";

        /// <summary>
        ///Guest name
        /// </summary>
        public static string GuestName = "GN";
        /// <summary>
        ///Guest title
        /// </summary>
        public static string GuestTitle = "GT";
        /// <summary>
        /// ///Old room number
        /// </summary>
        public static string OldRoomNo = "RO";
        /// <summary>
        ///FIAS Local system calendar date – MMDD
        /// </summary>
        public static string FiasDate = "DA";
        /// <summary>
        ///FIAS Local system time of day – HHMM
        /// </summary>
        public static string FiasTime = "TI";
        /// <summary>
        ///Answer status
        /// </summary>
        public static string AnswStat = "AS";
        /// <summary>
        ///No response 
        /// </summary>
        public static string AnswStatNoResp = "NR";
        /// <summary>
        ///Ok
        /// </summary>
        public static string AnswStatOk = "OK";
        /// <summary>
        ///Swap Flag 
        /// </summary>
        public static string SwapFlag = "SF";
        /// <summary>
        ///Room Restriction 
        /// </summary>
        public static string RoomRest = "CS";
        /// <summary>
        ///Do Not Disturb mode
        /// </summary>
        public static string DND = "DN";
        /// <summary>
        ///Common extention charge field 
        /// </summary>
        public static string MiniBarRights = "MR";
        /// <summary>
        ///Room Status
        /// </summary>
        public static string RoomStatus = "RS";
        /// <summary>
        ///Voice mail Field
        /// </summary>
        public static string VMStatus = "VM";
        /// <summary>
        ///Message Light Status
        /// </summary>
        public static string MLStatus = "ML";

        /// <summary>
        ///Report Indicator
        /// </summary>
        public static string RecIndicator = "RI";
        /// <summary>
        ///Field list for the link parnetr
        /// </summary>
        public static string FieldList = "FL";

        /// <summary>
        ///Interface parameters sent from PMS to PBX
        /// </summary>
        public static string Interface = "IF";
        /// <summary>
        ///Interface parameters sent from PBX to PMS to enforce field length restrictions
        /// </summary>
        public static string Vers = "V#";
        /// <summary>
        ///Posting type
        /// </summary>
        public static string PostType = "PT";
        /// <summary>
        ///Miniar article
        /// </summary>
        public static string MinibarArticle = "MA";
        /// <summary>
        ///Packet total
        /// </summary>
        public static string NoOfArticles = "M#";
        /// <summary>
        ///Packet sequence number
        /// </summary>
        public static string SequenceNo = "P#";
        /// <summary>
        ///Total amount of posting
        /// </summary>
        public static string TotalAmount = "TA";
        /// <summary>
        /// Dialed digits of a call
        /// </summary>
        public static string DialedDigits = "DD";
        /// <summary>
        /// Duration of a call
        /// </summary>
        public static string Duration = "DU";
        /// <summary>
        /// Workstation and sales outlet codes carry no summary; they appear only as field
        /// identifiers here.
        /// </summary>
        public static string WorkstationID = "WS";
        public static string SalesOutlet = "SO";
    }
}
