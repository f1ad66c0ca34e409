using System;

namespace MELDADEX.RMSPOP.Common {
    /// <summary>A value was refused; Field names the field at fault (may be null).</summary>
    public class ValidationException : Exception {
        public ValidationException(string message) : base(message) {
        }

        public ValidationException(string message, string field) : base(message) {
            Field = field;
        }

        public string Field { get; private set; }
    }

    /// <summary>The user cancelled the edit; Field names the field (may be null).</summary>
    public class CancellException : Exception {
        public CancellException() {
        }

        public CancellException(string field) {
            Field = field;
        }

        public string Field { get; private set; }
    }

    /// <summary>Ends an edit early, handing a value (an ID) back to the caller.</summary>
    public class ReturnValueException : Exception {
        public ReturnValueException(string field, int value) {
            Field = field;
            Value = value;
        }

        public string Field { get; private set; }
        public int Value { get; private set; }
    }
}
