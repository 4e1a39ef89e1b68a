// Stand-in for LumenWorks' CsvReader (LumenWorksCsvReader is not served): the members SolriVia calls,
// with the parsing handed on to CsvHelper's CsvParser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    [Flags]
    public enum ValueTrimmingOptions
    {
        None = 0,
        UnquotedOnly = 1,
        QuotedOnly = 2,
        All = UnquotedOnly | QuotedOnly
    }

    public class DuplicateHeaderEventArgs : EventArgs
    {
        public DuplicateHeaderEventArgs(string headerName, int index)
        {
            HeaderName = headerName;
            Index = index;
        }

        public string HeaderName { get; set; }
        public int Index { get; private set; }
    }

    public class CsvReader : IDisposable
    {
        private readonly CsvParser _parser;
        private string[] _headers;
        private string[] _record;
        private string[] _pending;
        private bool _started;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
            : this(reader, hasHeaders, delimiter, '"', '"', '#', ValueTrimmingOptions.UnquotedOnly)
        {
        }

        /// <summary>A quote of '\0' reads quotes as plain characters.</summary>
        public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
        {
            HasHeaders = hasHeaders;
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = delimiter.ToString(),
                HasHeaderRecord = hasHeaders,
                AllowComments = comment != '\0',
                Comment = comment == '\0' ? '#' : comment,
                BadDataFound = null,
                MissingFieldFound = null,
                TrimOptions = trimmingOptions == ValueTrimmingOptions.None ? TrimOptions.None : TrimOptions.Trim,
            };
            if (quote == '\0')
            {
                configuration.Mode = CsvMode.NoEscape;
            }
            else
            {
                configuration.Quote = quote;
                configuration.Escape = escape;
            }
            _parser = new CsvParser(reader, configuration);
        }

        public event EventHandler<DuplicateHeaderEventArgs> DuplicateHeaderEncountered;

        public bool HasHeaders { get; private set; }

        public int FieldCount
        {
            get
            {
                Start();
                if (_headers != null) return _headers.Length;
                return (_record ?? _pending ?? new string[0]).Length;
            }
        }

        public string[] GetFieldHeaders()
        {
            Start();
            return _headers == null ? new string[0] : (string[])_headers.Clone();
        }

        public bool ReadNextRecord()
        {
            Start();
            if (_pending != null)
            {
                _record = _pending;
                _pending = null;
                return true;
            }
            _record = _parser.Read() ? _parser.Record : null;
            return _record != null;
        }

        public string this[int index]
        {
            get { return index < _record.Length ? _record[index] : null; }
        }

        public string this[string header]
        {
            get { return this[Array.IndexOf(_headers, header)]; }
        }

        /// <summary>
        /// Reads the header row, renaming repeated headers through DuplicateHeaderEncountered; without
        /// headers the first record is read ahead so that FieldCount is known.
        /// </summary>
        private void Start()
        {
            if (_started) return;
            _started = true;
            if (!_parser.Read()) return;
            if (!HasHeaders)
            {
                _pending = _parser.Record;
                return;
            }
            _headers = _parser.Record;
            var seen = new HashSet<string>();
            for (int i = 0; i < _headers.Length; i++)
            {
                if (!seen.Add(_headers[i]) && DuplicateHeaderEncountered != null)
                {
                    var args = new DuplicateHeaderEventArgs(_headers[i], i);
                    DuplicateHeaderEncountered(this, args);
                    _headers[i] = args.HeaderName;
                    seen.Add(_headers[i]);
                }
            }
        }

        public void Dispose()
        {
            _parser.Dispose();
        }
    }
}
