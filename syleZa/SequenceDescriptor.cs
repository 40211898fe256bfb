using System;

namespace syleZa
{
    /// <summary>
    /// Represents one element of the cache (used for sequenced messages like minibar articles)
    /// </summary>
    class SequenceDescriptor
    {
        private DateTime expirationDt;
        private PostingTypes postingType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceDescriptor"/> class.
        /// </summary>
        /// <param name="postingType">Message type (minibar/ca) to be included in the cache</param>
        public SequenceDescriptor(PostingTypes postingType)
        {
            // An entry is valid for 5 minutes from creation, measured in local time.
            this.expirationDt = DateTime.Now.AddMinutes(5);
            this.postingType = postingType;
        }

        /// <summary>
        /// Returns whether the value found in cache is expired
        /// </summary>
        public bool IsExpired
        {
            get
            {
                // Expiry is checked on each read and nothing removes the entry; the cache owner
                // must drop expired entries itself.
                return (DateTime.Now > this.expirationDt);
            }
        }

        /// <summary>
        /// Gets the message type (minibar/ca)
        /// </summary>
        public PostingTypes PostingType
        {
            get { return this.postingType; }
        }       
    }
}
