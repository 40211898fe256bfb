using System;

namespace syleZa
{
    /// <summary>
    /// Holds when a call was answered and when its cost should be looked up in the database for the
    /// given extension.
    /// </summary>
    class SheduledCostCall
    {
        public DateTime AnswTime;
        public DateTime CheckDbTime;
        public string ExtNo;

        public SheduledCostCall(DateTime answTime, DateTime checkDbTime, string extNo)
        {
            // All three values are stored as given; no validation is done on the times or the
            // extension number.
            AnswTime = answTime; CheckDbTime = checkDbTime; ExtNo = extNo;
        }
    }
    /// <summary>
    /// Represents a pair of two objects
    /// </summary>
    class Pair
    {
        /// <summary>
        /// Both members are untyped, so readers must cast back to the types the producer stored.
        /// </summary>
        public object FirstObj;
        public object SecObject;
        /// <summary>
        /// Initializes a new instance of the <see cref="Pair"/> class
        /// </summary>
        /// <param name="firstObj">First object to be included in the pair</param>
        /// <param name="secobj">Second object to be included in the pain</param>
        public Pair(object firstObj, object secobj)
        {
            // The service passes its pause event first and itself second; consumers depend on that
            // order.
            FirstObj = firstObj; SecObject = secobj;
        }
    }
}
