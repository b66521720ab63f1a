using System;

namespace Win.AppConfig
{

    /// <summary>
    /// Used when a key is not found.
    /// </summary>
    public class ValueNotFoundException : Exception
    {

        /// <summary>
        /// Carries no message or inner exception; only the type identifies the failure.
        /// </summary>
        public ValueNotFoundException()
        {
        }


    }
}
