/*
 * Wraps a contained field type and forwards most work to it, adding only the brackets and the rule
 * that null means empty. Formatting writes null as [] and otherwise brackets the contained type's
 * output. Parsing strips the brackets and hands the inside to the contained type, or returns
 * default(T) when the inside is blank. Cycle detection, parser wiring and assignability checks
 * pass straight through to the contained type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// The Almevex optional type: a value of the contained type, or none. Written as [] when empty
    /// and as [value] otherwise; an empty optional is null.
    /// </summary>
    /// <typeparam name="T">the .NET type of the field: the contained type, or its Nullable for a primitive</typeparam>
    /// <typeparam name="C">the .NET type of the contained field type</typeparam>
    public class OptionalFieldType<T, C> : FieldType<T>
    {
        private readonly FieldType<C> containedType;

        internal OptionalFieldType(FieldType<C> containedType) : base("optional", typeof(T))
        {
            this.containedType = containedType;
        }

        /// <summary>
        /// The shared nodes table makes each type be visited once, even in recursive definitions; a
        /// fresh DFS from the contained type decides whether this optional can reach a cycle before
        /// the walk moves on into the contained type.
        /// </summary>
        internal override void SetCanContainCyclesRec(Hashtable nodes)
        {
            completedDefinition = true;
            if (nodes.ContainsKey(this))
            {
                return;
            }
            nodes.Add(this, true);
            SetCanContainCycles(DfsVisit(new Hashtable()));
            containedType.SetCanContainCyclesRec(nodes);
        }

        internal override bool DfsVisit(Hashtable nodes)
        {
            return containedType.DfsVisit(nodes);
        }

        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            return value == null ? "[]" : "[" + containedType.InternalFormat(value, fh, cyclicRefs) + "]";
        }

        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
            // seenTypes stops the walk at types already handled, so self-referring types do not
            // recurse for ever; the contained type is wired to the parser before it is registered
            // with it.
            if (!seenTypes.Contains(containedType))
            {
                seenTypes.Add(containedType);
                containedType.SetEventParser(eventParser, seenTypes);
                eventParser.InternalRegisterType(containedType);
            }
        }

        internal override void assertAssignable(object c, string fieldName)
        {
            // Null is always accepted, since it is the empty optional.
            if (c != null)
            {
                containedType.assertAssignable(c, fieldName);
            }
        }

        public override T Parse(string value)
        {
            return Parse(value, new List<AnyFieldValue>());
        }

        internal override T Parse(string value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            DefinitionCompleted();
            value = value.Trim();
            int n = value.Length;
            // Example: " [ 5 ] " trims to "[ 5 ]" and " 5 " goes to the contained type; "[ ]"
            // yields default(T), which is null for a reference or Nullable T; "5" or "[" throws.
            if (n < 2 || value[0] != '[' || value[n - 1] != ']')
            {
                throw new ParserRuntimeException("OptionalType: no open/close bracket in " + value);
            }
            string contained = value.Substring(1, n - 2);
            if (contained.Trim().Length == 0)
            {
                return default(T);
            }
            return (T)containedType.ParseObject(contained, alreadyVisitedObjects);
        }

        public override string Name
        {
            get
            {
                // A contained name ending in > gets " >", so nested closers stay apart, as in
                // ...<...<integer> >.
                return base.ToString() + "<" + containedType.Name + (containedType.Name.EndsWith(">") ? " >" : ">");
            }
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", base.ToString(), containedType.ToString());
        }

        public override T DefaultValue()
        {
            return default(T);
        }
    }
}
