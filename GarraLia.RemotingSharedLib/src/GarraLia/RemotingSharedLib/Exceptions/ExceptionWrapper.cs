/*
 * Wraps an exception so that its message, stack trace, Data dictionary and full type name survive
 * serialization, while a separately given inner exception is chained as usual. StackTrace and Data
 * are overridden to return the original's values instead of the wrapper's own.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Exceptions
{
    [Serializable]
    public class ExceptionWrapper : Exception
    {
        private readonly string _stackTrace;
        private readonly IDictionary _data;
        private readonly string _originalExceptionTypeName;

        public ExceptionWrapper(Exception originalException, Exception inner)
            : base(originalException.Message, inner)
        {
            // Captured now, so StackTrace reports where the original was thrown, not where the
            // wrapper is.
            _stackTrace = originalException.StackTrace;
            _data = originalException.Data;
            _originalExceptionTypeName = originalException.GetType().FullName;
        }

        public ExceptionWrapper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Key names must match GetObjectData.
            _stackTrace = info.GetString("_stackTrace");
            _data = (IDictionary)info.GetValue("_data", typeof(IDictionary));
            _originalExceptionTypeName = info.GetString("_originalExceptionTypeName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call first stores message, inner exception and other Exception state; the
            // three extra values follow under the keys the serialization constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("_stackTrace", _stackTrace);
            info.AddValue("_data", _data);
            info.AddValue("_originalExceptionTypeName", _originalExceptionTypeName);
        }

        public override string StackTrace
        {
            get { return _stackTrace; }
        }

        public override IDictionary Data
        {
            get { return _data; }
        }

        public string OriginalExceptionTypeName
        {
            get { return _originalExceptionTypeName; }
        }
    }
}
