/*
 * Types for UHLL frames as the client connection decodes them. UHLLObj holds the header values of
 * one frame and its list of data fields, and UhllMess holds one field with its three-digit id and
 * length. The constant classes give message type numbers and field ids to compare against.
 */
using System;
using System.Collections.Generic;

namespace syleZa
{
    public class UHLLObj
    {//<SOH> <MESS LENGTH> <STX> <Message Type><DMM> <RESERVED> <TRANSACTION> <Sequence> <DF ID> <Length> <Message Data> … <DF ID> <Length> <Message Data> <ETX> <LRC>
        /// <summary>
        /// Parsed from two ASCII digits; 0 when they are not numeric.
        /// </summary>
        public ushort messType;
        public string dmm;
        public int transaction;
        public int seqNo;
        /// <summary>
        /// Created empty so fields can be appended as they are read.
        /// </summary>
        public List<UhllMess> messageList;

        public UHLLObj()
        {
            messageList= new List<UhllMess>();
        }
    }

    public class UhllMess
    {
        public int dfID;
        public int length;
        public string data;
    }

    public class SupportedMess
    {
        public const UInt16 CheckInRoom = 14;
        public const UInt16 CheckOutRoom = 15;
        public const UInt16 MaidCode = 17;
        public const UInt16 RoomMove = 18;
        public const UInt16 DND = 19;
        public const UInt16 RqMessCount = 22;
        public const UInt16 GuestMessStat = 28;
        public const UInt16 NewMessNotif = 36;
        public const UInt16 RestrictPhone = 60;
        public const UInt16 ACKMess = 45;
        public const UInt16 NACKMess = 46;
    }

    public class DFID
    {
        public const int FullName = 8;
        public const int genStat = 144;
        public const int NewStationNo = 165;
        public const int StationNO = 174;
        public const int UnrMessCount = 171;
    }

    /// <summary>
    /// The int parameter is not used. The constructor sets every field to an empty string, whereas
    /// default(DFIDData) leaves them null.
    /// </summary>
    public struct DFIDData
    {
        public string FulName;
        public string GenStat;
        public string unrMessCount;
        public string NewExtNumber;
        public string ExtNumber;

        public DFIDData(int i)
        {
            FulName = String.Empty;
            NewExtNumber = String.Empty;
            ExtNumber = String.Empty;
            GenStat = String.Empty;
            unrMessCount=String.Empty;
        }
    }
}
