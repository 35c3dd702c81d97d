/*
 * Parses one raw swipe report from a card reader into encrypted track 1 and track 2 bytes, a
 * ten-byte KSN and the last four digits of the masked track 1 text. The constructor hands the
 * buffer to AnalyzeSwipeData, which reads fixed offsets: the track lengths at bytes 4 and 5, track
 * 1 from 0x8, track 2 from 0x78, the KSN from 496, and masked track 1 data whose length is at
 * 0x1FA and whose bytes start at 0x1FD. Callers then read the results through the read-only
 * properties.
 */
using System;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    internal class CreditCardSwipe
    {
        #region Private Properties
        private byte[] m_abEncryptedTrack1;
        private byte[] m_abEncryptedTrack2;
        private byte[] m_abKSN;
        private string m_strLast4 = string.Empty;

        /// <summary>
        /// Read from byte 4 of the report; zero leaves EncryptedTrack1 null.
        /// </summary>
        public byte m_bTrack1EncryptedLength;
        
        public byte m_bTrack2EncryptedLength;

        public byte m_bTrack1MaskedDataLength;

        public byte[] m_abTrack1MaskedData;

        #endregion

        #region Public Properties

        public byte[] EncryptedTrack1
        {
            get { return m_abEncryptedTrack1; }
        }

        public byte[] EncryptedTrack2
        {
            get { return m_abEncryptedTrack2; }
        }

        public byte[] KSN
        {
            get { return m_abKSN; }
        }

        public string Last4
        {
            get { return m_strLast4; }
        }

        public bool SuccessfulScan
        {
            get
            {
                // AnalyzeSwipeData sets the KSN on every path that gets past its length check, so
                // for any constructed object this is true exactly when at least one track length
                // was nonzero.
                if ((m_abEncryptedTrack1 != null || m_abEncryptedTrack2 != null) && m_abKSN != null)
                    return true;
                return false;
            }
        }

        #endregion

        public CreditCardSwipe(byte[] abData)
        {
            if (abData == null)
                throw new ArgumentNullException("abData");
            AnalyzeSwipeData(abData);
        }

        private void AnalyzeSwipeData(byte[] abData)
        {
            if (abData == null)
                throw new ArgumentNullException("abData");

            // Make sure there's enough data for a KSN
            if (abData.Length < 888)
                throw new ApplicationException("abData length is not longer then 505, so not long enough to see KSN");

            // The encrypted tracks
            m_bTrack1EncryptedLength = abData[0x4];
            m_bTrack2EncryptedLength = abData[0x5];

            // Track 1
            if (m_bTrack1EncryptedLength > 0)
            {
                // A zero length skips this block, so the track property stays null rather than
                // holding an empty array.
                byte[] a_bTK = new byte[m_bTrack1EncryptedLength];

                if (m_bTrack1EncryptedLength > 0)
                    Buffer.BlockCopy(abData, 0x8, a_bTK, 0, m_bTrack1EncryptedLength);

                m_abEncryptedTrack1 = a_bTK;
            }

            // Track 2
            if (m_bTrack2EncryptedLength > 0)
            {
                byte[] a_bTK = new byte[m_bTrack2EncryptedLength];

                if (m_bTrack2EncryptedLength > 0)
                    Buffer.BlockCopy(abData, 0x78, a_bTK, 0, m_bTrack2EncryptedLength);

                m_abEncryptedTrack2 = a_bTK;
            }

            // Try to get 20 digit KSN
            byte[] abKSN = new byte[10];

            // The 888-byte minimum keeps every read in bounds: track 2 ends by 120 + 255 = 375,
            // and masked data ends by 509 + 255 = 764.
            Buffer.BlockCopy(abData, 496, abKSN, 0, 10);
            m_abKSN = abKSN;

            // Try to parse out the last 4 digits.
            m_bTrack1MaskedDataLength = abData[0x1FA];

            m_abTrack1MaskedData = new byte[m_bTrack1MaskedDataLength];
            Buffer.BlockCopy(abData, 0x1FD, m_abTrack1MaskedData, 0, m_abTrack1MaskedData.Length);
            string strT1 = System.Text.Encoding.UTF7.GetString(m_abTrack1MaskedData);

            int indexOf = strT1.IndexOf('^');

            if (indexOf > -1)
            {
                // Takes the four characters before the first '^'; for example, masked text
                // "%B40********1234^X" gives "1234". Without a '^', Last4 keeps its empty default.
                m_strLast4 = strT1.Substring(indexOf - 4, 4);
            }
        }
    }
}
