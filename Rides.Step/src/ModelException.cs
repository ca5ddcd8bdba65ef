/*
 * Represents one model-validation failure as an exception that carries an ErrorCodes value and an
 * optional data payload, such as the offending name or size. ActivityDef.Validate creates these
 * and returns them rather than throwing. Message is overridden, so any text passed to a
 * constructor is ignored. Each code maps to a fixed string made of a key, a semicolon and fallback
 * text, and unlisted codes fall back to the enum name. GetObjectData and the public serialization
 * constructor write and read the code as an int and the data under fixed keys.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace rides.step.def
{
    [Serializable]
    public class ModelException : System.ApplicationException
    {
        /// <summary>
        /// GetObjectData stores these numeric values, so reordering or inserting members changes
        /// how previously serialized exceptions are read back.
        /// </summary>
        public enum ErrorCodes
        {
            #region ErrorCodes
            undefined,
            invalidModelCode,
            invalidModelRev,
            invalidStepList,
            invalidStepName,
            invalidFieldsList,
            invalidFieldName,
            invalidFieldDateTimeFormat,
            invalidFieldBooleanFormat,
            dupStepName,
            dupFieldName,
            reservedFieldName,
            invalidFieldImageSize,
            #endregion // End - EorrorCodes
        }

        #region Fields
        ErrorCodes _errorCode;
        private object _data;
        #endregion // End Fields - ModelException

        #region Serializable support
        // Serialization support
        protected ModelException(ErrorCodes err, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Only err is set here, and nothing is read from info for the code or data. The public
            // (info, context) constructor is the one that restores both.
            _errorCode = err;
        }
        #endregion // End Serialization Support - ModelException

        #region Constructors
        // Constructors
        public ModelException(ErrorCodes err, string message, Exception innerException) : base(message, innerException)
        {
            _errorCode = err;
        }

        /// <summary>
        /// This is the only constructor that sets data. The others leave it null unless the data
        /// property is assigned afterwards, as Validate does with object initializers.
        /// </summary>
        public ModelException(ErrorCodes err, Exception innerException, object data) : base("", innerException)
        {
            _errorCode = err;
            _data = data;
        }
        public ModelException(ErrorCodes err, Exception innerException) : base("", innerException)
        {
            _errorCode = err;
        }
        public ModelException(ErrorCodes err, string message) : base(message)
        {
            _errorCode = err;
        }
        public ModelException(ErrorCodes err) : base()
        {
            _errorCode = err;
        }
        #endregion // End Constructors - ModelException

        #region Exception Overrides
        // Exception overrides
        public ModelException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The keys and the int cast must match what GetObjectData writes.
            errorCode = (ErrorCodes)info.GetInt32("errorCode");
            data = info.GetValue("data", typeof(object));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // The code is written as its int value. Data is written as a plain object, so its
            // contents must themselves be serializable for serialization to succeed.
            info.AddValue("errorCode", (int)this._errorCode);
            info.AddValue("data", this._data);
            base.GetObjectData(info, context);
        }
        #endregion // End Exception Overrides - ModelException

        #region Properties
        /// <summary>
        /// The internal setter lets the serialization constructor and code in the same assembly
        /// change the code, while outside callers can only read it.
        /// </summary>
        public ErrorCodes errorCode { get => _errorCode; internal set => _errorCode = value; }
        public override string Message
        {
            get
            {
                switch (_errorCode)
                {
                    case ErrorCodes.undefined: return "@ModelException_undefined;Errore non definito";
                    case ErrorCodes.invalidModelCode: return "@ModelException_invalidModelCode;Codice del modello non valido. I caratteri validi per il codice sono gli stessi validi per un nome file";
                    case ErrorCodes.invalidModelRev: return "@ModelException_invalidModelRev;Revisione del modello non valida, non può essere negativa";
                    case ErrorCodes.invalidStepList: return "@ModelException_invalidStepList;Lista di step vuota o non valida";
                    case ErrorCodes.invalidStepName: return "@ModelException_invalidStepName1;Nome dello step non valido, il nome deve iniziare con una lettera {a/A --> z/Z} e i caratteri consentiti sono: { a/A --> z/Z, 0 --> 9, _ }";
                    case ErrorCodes.invalidFieldsList: return "@ModelException_invalidFieldsList;Lista di campi vuota o non valida";
                    case ErrorCodes.invalidFieldName: return "@ModelException_invalidFieldName1;Nome del campo non valido, il nome deve iniziare con una lettera {a/A --> z/Z} e i caratteri consentiti sono: { a/A --> z/Z, 0 --> 9, _ }";
                    case ErrorCodes.invalidFieldDateTimeFormat: return "@ModelException_invalidFieldDateTimeFormat;Formato del campo data non valido";
                    case ErrorCodes.invalidFieldBooleanFormat: return "@ModelException_invalidFieldBooleanFormat;Formato del campo booleano non valido";
                    case ErrorCodes.invalidFieldImageSize: return "@ModelException_invalidFieldImageSize;Dimensione dell'immagine non valida";
                    case ErrorCodes.reservedFieldName: return "@ModelException_reservedFieldName;Nome del campo riservato";
                    case ErrorCodes.dupFieldName: return "@ModelException_dupFieldName;Presenti nomi di campi duplicati";
                    case ErrorCodes.dupStepName: return "@ModelException_dupStepName;Presenti nomi di step duplicati";
                    default: return _errorCode.ToString();
                }
            }
        }
        #endregion // End Properties - ModelException

        #region Data Inner Property
        /// <summary>
        /// The public setter lets callers attach the failing value after construction. Validate
        /// fills it with the offending code, revision, name, or a width/height string.
        /// </summary>
        public object data { get => _data; set => _data = value; }
        #endregion // End Data Inner Field - ModelException
    }
}
