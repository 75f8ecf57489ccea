/*
 * Describes one request template: a path template, a method, timeouts, headers, extra parameters
 * and transfer flags. Templates are built once and frozen, after which every setter throws
 * InvalidOperationException. A caller then takes a Clone, which is unfrozen and has its own
 * dictionaries, and adjusts that copy. Method is fixed at construction and has no setter.
 */
using System;
using System.Collections.Generic;
using GarroTia.Utils.Collections;

namespace GarroTia.Communication.Protocols
{
    public class RequestDefinition
    {
        // Allow pre-definition of all protocol requests, frozen, and then clone them and update the clone when an actual request is needed
        private bool _isFrozen;
        
        private string _pathTemplate;
        private readonly string _method;
        /// <summary>
        /// Held in milliseconds, so the default is 300000; the other nullable settings start as
        /// null.
        /// </summary>
        private int? _timeout = 5 * 60 * 1000; // 5 minutes
        private int? _readWriteTimeout;
        private IDictionary<string, string> _headers;
        private IDictionary<string, string> _extraParameters;
        private string _contentType;
        private string _accept;
        private bool? _allowWriteStreamBuffering;
        private bool? _sendChunked;

        public RequestDefinition(string pathTemplate, string method)
        {
            _pathTemplate = pathTemplate;
            _method = method;
            // Header and parameter keys compare case-insensitively, so "Accept" and "accept" are
            // the same entry.
            _headers = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _extraParameters = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        }

        public bool IsFrozen => _isFrozen;

        public void Freeze()
        {
            // The dictionaries are replaced by read-only wrappers before the flag is set, so their
            // contents are exposed only through the read-only type, while the property setters are
            // blocked through CheckFrozen.
            _headers = new ReadOnlyDictionary<string, string>(_headers, true);
            _extraParameters = new ReadOnlyDictionary<string, string>(_extraParameters, true);
            _isFrozen = true;
        }

        public string PathTemplate
        {
            get { return _pathTemplate; }
            set
            {
                CheckFrozen();
                _pathTemplate = value;
            }
        }

        public string Method => _method;

        public int? Timeout
        {
            get { return _timeout; }
            set
            {
                CheckFrozen();
                _timeout = value;
            }
        }

        public int? ReadWriteTimeout
        {
            get { return _readWriteTimeout; }
            set
            {
                CheckFrozen();
                _readWriteTimeout = value;
            }
        }

        public IDictionary<string, string> Headers
        {
            get { return _headers; }
            set
            {
                CheckFrozen();
                _headers = value;
            }
        }

        public IDictionary<string, string> ExtraParameters
        {
            get { return _extraParameters; }
            set
            {
                CheckFrozen();
                _extraParameters = value;
            }
        }

        public string ContentType
        {
            get { return _contentType; }
            set
            {
                CheckFrozen();
                _contentType = value;
            }
        }

        public string Accept
        {
            get { return _accept; }
            set
            {
                CheckFrozen();
                _accept = value;
            }
        }

        public bool? AllowWriteStreamBuffering
        {
            get { return _allowWriteStreamBuffering; }
            set
            {
                CheckFrozen();
                _allowWriteStreamBuffering = value;
            }
        }

        public bool? SendChunked
        {
            get { return _sendChunked; }
            set
            {
                CheckFrozen();
                _sendChunked = value;
            }
        }

        public RequestDefinition Clone()
        {
            // MemberwiseClone copies the scalar settings and the frozen flag. The flag is then
            // cleared and both dictionaries are copied, so edits to the clone never reach the
            // shared frozen template, and the copies keep case-insensitive keys.
            var result = (RequestDefinition)MemberwiseClone();
            result._isFrozen = false;
            result._headers = new Dictionary<string, string>(_headers, StringComparer.CurrentCultureIgnoreCase);
            result._extraParameters = new Dictionary<string, string>(_extraParameters, StringComparer.CurrentCultureIgnoreCase);
            return result;
        }

        private void CheckFrozen()
        {
            // Every setter calls this first, so a frozen object is left unchanged when the
            // exception is thrown.
            if (_isFrozen) throw new InvalidOperationException("This object is frozen and can't be modified");
        }
    }
}
