/*
 * Stand-in for the TLV library's TLVParser: hex text to bytes, and BER-TLV parsing of EMV data
 * into a tag -> hex value map (multi-byte tags, long-form lengths, constructed tags parsed into
 * their children too).
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TLV
{
    public static class TLVParser
    {
        public static byte[] getByteArrayFromHexString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];
            hex = hex.Replace(" ", string.Empty);
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static string getHexString(byte[] data, int offset, int length)
        {
            StringBuilder sb = new StringBuilder(length * 2);
            for (int i = offset; i < offset + length; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }

        /// <param name="hasLengthHeader">the data starts with its own two-byte length</param>
        public static Dictionary<string, string> parseEMVData(byte[] data, bool hasLengthHeader)
        {
            var tags = new Dictionary<string, string>();
            if (data == null)
                return tags;
            int start = hasLengthHeader ? 2 : 0;
            int end = hasLengthHeader && data.Length >= 2 ? Math.Min(data.Length, 2 + ((data[0] << 8) | data[1])) : data.Length;
            parse(data, start, end, tags);
            return tags;
        }

        private static void parse(byte[] data, int i, int end, Dictionary<string, string> tags)
        {
            while (i < end)
            {
                if (data[i] == 0x00 || data[i] == 0xFF) { i++; continue; } // padding
                int tagStart = i;
                bool constructed = (data[i] & 0x20) != 0;
                if ((data[i++] & 0x1F) == 0x1F)
                    while (i < end && (data[i++] & 0x80) != 0) { }
                string tag = getHexString(data, tagStart, i - tagStart);
                if (i >= end)
                    return;

                int length = data[i++];
                if ((length & 0x80) != 0)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int n = 0; n < count && i < end; n++)
                        length = (length << 8) | data[i++];
                }
                length = Math.Min(length, end - i);

                tags[tag] = getHexString(data, i, length);
                if (constructed)
                    parse(data, i, i + length, tags);
                i += length;
            }
        }

        public static string getTagValue(Dictionary<string, string> tags, string tag)
        {
            string value;
            return tags != null && tags.TryGetValue(tag.ToUpper(), out value) ? value : string.Empty;
        }
    }
}
