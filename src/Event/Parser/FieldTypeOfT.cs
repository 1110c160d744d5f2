/*
 * Adds typed parsing and defaults on top of FieldType: the untyped ParseObject and GetDefaultValue
 * forward to Parse and DefaultValue, so subclasses implement only the typed methods.
 */
using System;
using System.Collections.Generic;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// Abstract base type for all field types	
    /// </summary>
    public abstract class FieldType<T> : FieldType
    {
        protected internal FieldType(String typeName, Type clazz) : base(typeName, clazz) {}

        public Field<T> NewField(String name)
        {
            return new Field<T>(name, this);
        }

        public abstract T Parse(String value);

        /// <summary>
        /// By default the list of already visited any values is ignored; AnyFieldType overrides
        /// this to resolve back-references.
        /// </summary>
        internal virtual T Parse(String value, List<AnyFieldValue> alreadyVisitedObjects){
            return Parse(value);
        }
        
        internal sealed override Object ParseObject(String value, List<AnyFieldValue> alreadyVisitedObjects){
            return Parse(value, alreadyVisitedObjects) ;
        }

        sealed public override object ParseObject(string value)
        {
            return Parse(value);
        }

        public abstract T DefaultValue();

        public override object GetDefaultValue()
        {
            return DefaultValue();
        }
    }
    /// <summary>
    /// Limits T to reference types, as PrimitiveFieldType limits it to value types.
    /// </summary>
    public abstract class ReferenceFieldType<T> : FieldType<T>  where T : class{
        protected internal ReferenceFieldType(String typeName, Type clazz) : base(typeName, clazz) {}
    }

}
