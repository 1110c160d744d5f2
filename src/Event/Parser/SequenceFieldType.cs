/*
 * Gives the sequence type in two forms: a generic class that does the work, and a non-generic
 * class for element types known only at run time, which forwards every member to a generic
 * instance over object. Formatting takes any IEnumerable; when cyclicRefs is set, it records each
 * list in the format helper's table under a new index and writes @index on meeting the same list
 * again. Parsing first lets HandleRepetitions resolve a value already read, then checks the
 * brackets, records the new list in alreadyVisitedObjects and reads elements token by token
 * through the element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// The Almevex sequence type: elements of one type, written as [e1,e2,...]. As in
    /// <see cref="DictionaryFieldType{TKey,TValue}"/>, a sequence already written or read in the same
    /// value is referred to as @n where its type can contain cycles.
    /// </summary>
    public class SequenceFieldType<E> : ReferenceFieldType<IList<E>>
    {
        /// <summary>
        /// Held as non-generic FieldType so that the run-time form can pass an element type whose
        /// .NET type is not known at compile time.
        /// </summary>
        private readonly FieldType elementType;

        internal SequenceFieldType(FieldType<E> elementType) : this(elementType, typeof(IList<E>))
        {
        }

        /// <summary>
        /// clazz is the type that assertAssignable checks values against; the run-time form passes
        /// IList instead of IList&lt;E&gt;.
        /// </summary>
        internal SequenceFieldType(FieldType elementType, Type clazz) : base("sequence", clazz)
        {
            this.elementType = elementType;
        }

        internal override void SetCanContainCyclesRec(Hashtable nodes)
        {
            completedDefinition = true;
            if (nodes.ContainsKey(this))
            {
                return;
            }
            nodes.Add(this, true);
            SetCanContainCycles(DfsVisit(new Hashtable()));
            elementType.SetCanContainCyclesRec(nodes);
        }

        internal override bool DfsVisit(Hashtable nodes)
        {
            return elementType.DfsVisit(nodes);
        }

        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            // Anything that is not enumerable, null included, is written as the empty sequence [].
            IEnumerable list = value as IEnumerable;
            if (list == null)
                return "[]";
            // The first time a list is met it is stored under the next index; a later meeting of
            // the same object in the same formatting writes @index instead of recursing, which
            // stops a list that contains itself from looping.
            if (cyclicRefs)
            {
                Hashtable objs = fh.GetSelfRefObjects();
                if (objs.ContainsKey(value))
                {
                    return "@" + objs[value];
                }
                objs.Add(value, fh.NextSelfRefIndex());
            }
            StringBuilder result = new StringBuilder("[");
            bool first = true;
            foreach (object element in list)
            {
                if (!first)
                    result.Append(",");
                first = false;
                result.Append(elementType.InternalFormat(element, fh, cyclicRefs));
            }
            return result.Append("]").ToString();
        }

        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
            if (!seenTypes.Contains(elementType))
            {
                seenTypes.Add(elementType);
                elementType.SetEventParser(eventParser, seenTypes);
                eventParser.InternalRegisterType(elementType);
            }
        }

        internal override void assertAssignable(object c, string fieldName)
        {
            // Null passes; any other value's run-time type must be assignable to the class given
            // at construction.
            if (c != null && !TypeClass.IsAssignableFrom(c.GetType()))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }

        public override IList<E> Parse(string value)
        {
            return Parse(value, new List<AnyFieldValue>());
        }

        internal override IList<E> Parse(string value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            DefinitionCompleted();
            value = value.Trim();
            // A non-null result from HandleRepetitions is a value already read in this parse,
            // returned as it is instead of parsing a new list.
            AnyFieldValue repVal = HandleRepetitions(value, alreadyVisitedObjects);
            if (repVal != null)
            {
                return (IList<E>)repVal.Value;
            }
            int n = value.Length;
            if (n < 2 || value[0] != '[' || value[n - 1] != ']')
            {
                throw new ParserRuntimeException("SequenceType: no open/close bracket in " + value);
            }
            List<E> list = new List<E>();
            // The list is recorded before its elements are parsed, so an element that refers back
            // to it finds it in alreadyVisitedObjects.
            alreadyVisitedObjects.Add(new AnyFieldValue(this, list));
            // Each pass parses one token, skips white space, steps over one character (a comma, or
            // the closing bracket) and skips white space again. Example: "[1, 2]" with n=6 and
            // tokens "1" and "2": i=1, then 2, over ',' to 3, over the space to 4; then 5, over
            // ']' to 6, and the loop ends because 6 is not below 5. For "[]", i=1 equals n-1, so
            // there are no elements.
            int i = 1;
            while (i < n && char.IsWhiteSpace(value[i]))
                i++;
            while (i < n - 1)
            {
                string token = NextToken(value.Substring(i), elementType);
                list.Add((E)elementType.ParseObject(token, alreadyVisitedObjects));
                i = i + token.Length;
                while (i < n && char.IsWhiteSpace(value[i]))
                    i++;
                i++;
                while (i < n && char.IsWhiteSpace(value[i]))
                    i++;
            }
            return list;
        }

        public override string Name
        {
            get
            {
                return base.ToString() + "<" + elementType.Name + (elementType.Name.EndsWith(">") ? " >" : ">");
            }
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", base.ToString(), elementType.ToString());
        }

        /// <summary>
        /// A new list on each call, so callers never share one mutable default.
        /// </summary>
        public override IList<E> DefaultValue()
        {
            return new List<E>();
        }
    }

    /// <summary>
    /// A sequence whose element type is only known at run time; its values are <see cref="IList"/>s.
    /// </summary>
    public class SequenceFieldType : FieldType
    {
        /// <summary>
        /// Built over object elements with IList as the checked class; each member of this class
        /// forwards to it.
        /// </summary>
        readonly SequenceFieldType<object> bridge;

        public SequenceFieldType(FieldType elementType) : base("sequence", typeof(IList))
        {
            bridge = new SequenceFieldType<object>(elementType, typeof(IList));
        }

        internal override void SetCanContainCyclesRec(Hashtable nodes)
        {
            bridge.SetCanContainCyclesRec(nodes);
        }

        internal override bool DfsVisit(Hashtable nodes)
        {
            return bridge.DfsVisit(nodes);
        }

        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            return bridge.InternalFormat(value, fh, cyclicRefs);
        }

        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
            bridge.SetEventParser(eventParser, seenTypes);
        }

        public override string Format(object value)
        {
            return bridge.Format(value);
        }

        internal override void assertAssignable(object c, string fieldName)
        {
            bridge.assertAssignable(c, fieldName);
        }

        /// <summary>
        /// The bridge builds a List&lt;object&gt;, which is an IList, so the cast holds.
        /// </summary>
        public IList Parse(string value)
        {
            return (IList)bridge.Parse(value);
        }

        public override object ParseObject(string value)
        {
            return bridge.ParseObject(value);
        }

        internal override object ParseObject(string value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            return bridge.ParseObject(value, alreadyVisitedObjects);
        }

        public override string Name
        {
            get { return bridge.Name; }
        }

        public override string ToString()
        {
            return bridge.ToString();
        }

        public override object GetDefaultValue()
        {
            return bridge.DefaultValue();
        }
    }
}
