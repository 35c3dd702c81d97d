/*
 * Stand-in for LumenWorks' CachedCsvReader. It hands on to CsvHelper: the first record gives the
 * field headers, ReadNextRecord moves through the records, and a field is read by its index.
 * Missing fields read as empty; a record that fails to parse is passed over.
 */
using System;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public enum MissingFieldAction { ParseError, ReplaceByEmpty, ReplaceByNull }
    public enum ParseErrorAction { RaiseEvent, AdvanceToNextLine, ThrowException }

    public class CachedCsvReader : IDisposable
    {
        private readonly CsvReader reader;
        private string[] headers;

        public CachedCsvReader(TextReader reader, bool hasHeaders)
        {
            this.reader = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = hasHeaders,
                MissingFieldFound = null,
                BadDataFound = null
            });
            if (hasHeaders && this.reader.Read())
            {
                this.reader.ReadHeader();
                headers = this.reader.HeaderRecord;
            }
        }

        public MissingFieldAction MissingFieldAction { get; set; }
        public ParseErrorAction DefaultParseErrorAction { get; set; }

        public string[] GetFieldHeaders() { return headers ?? new string[0]; }

        public int GetFieldIndex(string header) { return Array.IndexOf(GetFieldHeaders(), header); }

        public bool ReadNextRecord()
        {
            while (true)
            {
                try
                {
                    return reader.Read();
                }
                catch (CsvHelperException) when (DefaultParseErrorAction == ParseErrorAction.AdvanceToNextLine)
                {
                }
            }
        }

        public string this[int field]
        {
            get
            {
                string value;
                if (reader.TryGetField(field, out value))
                    return value;
                return MissingFieldAction == MissingFieldAction.ReplaceByNull ? null : string.Empty;
            }
        }

        public void Dispose() { reader.Dispose(); }
    }
}
