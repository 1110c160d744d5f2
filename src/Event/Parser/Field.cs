using System;

namespace Almevex.Event.Parser
{
	/// <summary>
	/// Represents field used to describe a field in an event type. It has a name and a type. 
	/// </summary>
    /// <seealso cref="EventType"></seealso>
	public class Field
	{
        private string name;
        private FieldType type;

		/// <summary>
		/// Construct a new field with the given name and type.
		/// </summary> 
		public Field(string name, FieldType type)
		{
			this.name = name;
			this.type = type;
		}

		public virtual String Name
		{
			get
			{
				return name;
			}			
		}

		public virtual FieldType Type
		{
			get
			{
				return type;
			}			
		}		

		public override string ToString()
		{
			// String concatenation turns a null name or type into empty text, so this does not
			// throw.
			return name + ":" + type;
		}
	}

    /// <summary>
    /// Represents field used to describe a field in an event type. It has a name and a type. 
    /// This class provides full type safety.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Field<T> : Field
    {
        /// <summary>
        /// Kept beside the base copy so Type can return FieldType&lt;T&gt; without a cast. Both
        /// hold the same object passed to the constructor.
        /// </summary>
        readonly FieldType<T> type;

        /// <summary>
        /// Construct a new field with the given name and type.
        /// </summary> 
        public Field(string name, FieldType<T> type) : base (name, type)
        {
            this.type = type;
        }

        /// <summary>
        /// Gets the type of this field.
        /// </summary>
        public new FieldType<T> Type
        {
            // This hides the base Type rather than overriding it, so a plain Field reference still
            // returns the untyped FieldType.
            get
            {
                return type;
            }
        }
    }
}
