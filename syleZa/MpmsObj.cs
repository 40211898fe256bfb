/*
 * Holds one decoded command from the PMS link for a single extension: the function it requests,
 * the extension number, and a map of extra fields keyed by the string constants below. The server
 * connection builds one for each frame it accepts and puts it in the shared receive queue.
 */
using System.Collections.Generic;

namespace syleZa
{
    public class MPmsObj
    {
        /// <summary>
        /// Keys for Variables. Values are stored trimmed; for example, the DND on/off field is
        /// stored under DNDSTATE.
        /// </summary>
        public static string FNameVar = "FNAME";
        public static string LNameVar = "LNAME";
        public static string TOExtVar = "TOEXT";
        public static string MoveStat = "MOVESTAT";
        public static string TimeVar = "TIME";
        public static string RestrStatVar = "RESTRSTAT";
        public static string MessWaitStat = "MESSWAITSTAT";
        public static string DNDstate = "DNDSTATE";

        private FctType _fctType;
        private string _extNo;
        private Dictionary<string, string> _variables;

        public MPmsObj(FctType fctType, string extNo)
        {
            _fctType = fctType;
            _extNo = extNo;
            _variables = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Variables
        {
            get
            {
                return _variables;
            }
        }

        /// <summary>
        /// Settable because some parsers create the object before they have read the extension
        /// field.
        /// </summary>
        public string ExtNo
        {
            set
            {
                _extNo = value;
            }
            get
            {
                return _extNo;
            }
        }
        public FctType FuctionType
        {
            get { return _fctType; }
        }
    }
}
