using System;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// This class represents an Almevex PRIMITIVE field type.  An instance of PrimitiveFieldType is 
    /// used to encapsualte a type and its value.  PrimitiveFieldType instances are immutable
    /// and since the
    /// </summary>
    /// 
    /// <remarks>
    /// Note about Java/.NET serialization of ints/longs:
    /// Java: while parsing L suffix is ignored for overflow, casting to long is not an issue for Java so following works
    /// <c>-2147483648L  </c> => -2147483648 
    /// </remarks>
    public abstract class PrimitiveFieldType<T> : FieldType<T> where T : struct
    {
        /// <summary>
        /// Restricted to value types, so their values are boxed whenever they are stored as Object,
        /// e.g. in an event's field map.
        /// </summary>
        protected internal PrimitiveFieldType(String typeName, Type clazz) : base(typeName, clazz) {}
    }
}
