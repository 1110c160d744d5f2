using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// Encapsulates a value, plus access to the full type of the value. Instances of this class are returned by <see cref="AnyFieldType.Parse(string)"/>. 
    /// You don't normally need to create an instance of one of these directly - a good way to initialize an AnyFieldValue instance would 
    /// be to parse it with an AnyFieldType instance.
    /// </summary>
    public class AnyFieldValue
    {
        private static readonly Logger logger = Logger.GetLogger(typeof(AnyFieldValue));

        private FieldType type;
        /// <summary>
        /// The type of a field.
        /// </summary>
        public FieldType Type
        {
            get { return this.type; }
            // Private setters: the type and value are fixed at construction.
            private set { this.type = value; }
        }

        private object value;
        /// <summary>
        /// The value of a field.
        /// </summary>
        public object Value
        {
            get { return this.value; }
            private set { this.value = value; }
        }

        /// <summary>
        /// Creates a new any value wrapping a typed member. This returned 
        /// object is immutable, so no setters are required or supported.
        /// </summary>
        /// <param name="type"> The type of the wrapped value.</param>
        /// <param name="value"> The wrapped member.</param>
        public AnyFieldValue(FieldType type, object value)
        {
            this.Type = type;
            this.Value = value;
        }

        /// <summary>
        /// Creates a new any value with no type specified.
        /// </summary>
        public AnyFieldValue()
            : this(null, null)
        {
        }

        /// <summary>
        /// Gets the value of the field as a string.
        /// </summary>
        public override string ToString()
        {
            // With no type the result is "empty". String values are returned as stored, bypassing
            // Format; all other types go through Format, which completes the type definition
            // first.
            if (type == null)
                return "empty";
            else if (type is StringFieldType)
                return (string)value;
            else
                return type.Format(value);
        }
    }
}
