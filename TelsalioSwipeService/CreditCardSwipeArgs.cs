using System;

namespace syvaria.Tokenizer.TelsalioSwipeService
{

    /// <summary>
    /// Args for that something has swiped a credit card
    /// </summary>
    public class CreditCardSwipeArgs : EventArgs
    {
        /// <summary>
        /// Private reference to the credit card swipe
        /// </summary>
        private CreditCardSwipe m_ccSwipe;

        /// <summary>
        /// Credit card swipe that was parsed.
        /// </summary>
        internal CreditCardSwipe CreditCardSwipe
        {
            get { return m_ccSwipe; }
        }

        internal CreditCardSwipeArgs(CreditCardSwipe ccSwipe)
        {
            m_ccSwipe = ccSwipe;
        }
    }
}
