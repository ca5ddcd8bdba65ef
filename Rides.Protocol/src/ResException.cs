/*
 * Wraps an exception as a response, returning either the exception it was given or a
 * ProtocolException rebuilt from the error code _dwec.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class ResException : ResBase
    {
        /// <summary>
        /// Eccezione. Ignorata dalla serializzazione XML! Usare code o inserirla in campo su VO
        /// </summary>
        Exception _exception;

        public Exception Exception
        {
            get
            {
                // When _dwec is set, each read builds a new ProtocolException from it and
                // overwrites _exception, so the code takes precedence over the exception passed
                // in.
                if (_dwec != ProtocolException.ErrorCodes.notset)
                    _exception = new ProtocolException(_dwec);

                return _exception;
            }
        }

        public ProtocolException.ErrorCodes _dwec;

        public ResException()
        {
        }

        public ResException(Exception ex)
        {
            _exception = ex;
            if (_exception is ProtocolException)
                _dwec = ((ProtocolException)_exception).errorCode;
        }

        public override string ToString()
        {
            return "ResException: Code=" + _dwec.ToString() + ", Ex: " + Exception?.ToString();
        }
    }
}
