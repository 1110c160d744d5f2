using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// Field type whose values carry their own type. They are written as 'any(typeName,value)', or
    /// 'any()' when no type is set.
    /// </summary>
    public class AnyFieldType : ReferenceFieldType<AnyFieldValue>
    {
		private EventParser eventParser;

        public AnyFieldType()
            : base("any", typeof(AnyFieldValue))
        {
			// source code generator types can faithfully reproduce their type, and can be embedded inside an 'any', while Java types can never fully replicate
			// all the information necessary to reproduce themselves, (and shouldn't therefore be allowed inside an 'any').
			// The solution is to have the two languages different enough that equals can differentiate between the generated types (which have an eventType instance), and the
			// query-time types (which don't) - but we need the cycles to be picked up at the other end.
            this.SetCanContainCycles(true);
        }

        internal override void SetCanContainCyclesRec(System.Collections.Hashtable nodes)
        {
            //avoid Hashtable.Contains(object) - results in infinite recursion
            completedDefinition = true;
        }

        internal override bool DfsVisit(System.Collections.Hashtable nodes)
        {
            return true;
        }

        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
            // Setting the same parser again is allowed. A different one throws, because type names
            // inside values are looked up through this parser.
            if (this.eventParser != null && this.eventParser != eventParser)
            {
                throw new ParserRuntimeException("EventParser is already set on type \"" + Name +
                    "\"");
            }
            this.eventParser = eventParser;
        }

        internal override string InternalFormat(Object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (!(value is AnyFieldValue))
                throw new ParserRuntimeException("Expecting an object of type AnyFieldValue");
            AnyFieldValue anyfieldvalue = (AnyFieldValue)value;
            // wrap in whitespace in here to preserve a valid format in case of the emptiness of the string we're appending to
            // AnyFieldValue is immutable, so no need to worry about an infinite loop
            Hashtable objs;
            // With cyclic references on, a contained value the helper has already recorded is
            // written as '@' plus its recorded key instead of being formatted again.
            if (cyclicRefs && anyfieldvalue.Value != null)
            {
                objs = fh.GetSelfRefObjects();
                if (objs.ContainsKey(anyfieldvalue.Value))
                {
                    return "@" + objs[anyfieldvalue.Value];
                }
            }
            StringBuilder strbuffer = new StringBuilder("any(");
            if (anyfieldvalue.Type != null)
            {
                strbuffer.Append(anyfieldvalue.Type.Name);
                strbuffer.Append(",");
                strbuffer.Append(anyfieldvalue.Type.InternalFormat(anyfieldvalue.Value, fh, cyclicRefs));
            }
            strbuffer.Append(")");
            return strbuffer.ToString();
        }
        internal override void assertAssignable(Object c, String fieldName)
        {
            if (c != null && (!this.TypeClass.IsAssignableFrom(c.GetType())))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type" +
                    " of " + TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }

        public override AnyFieldValue Parse(String value)
        {
            return Parse(value, new List<AnyFieldValue>());
        }

        internal override AnyFieldValue Parse(String value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            DefinitionCompleted();
            // A non-null result from HandleRepetitions is returned before any syntax checks.
            AnyFieldValue v = HandleRepetitions(value, alreadyVisitedObjects);
            if(v != null){
                return v ;
            }
            if (this.eventParser == null)
                throw new ParserRuntimeException("AnyFieldType has not been associated with an EventParser. Did you forget to call RegisterType()?");
            //any(long, 42.9)
            value = value.Trim();
            if (!value.StartsWith("any"))
                throw new ParserRuntimeException("Could not find 'any' at the start of string");
            int startBracket = value.IndexOf("(");
            if (startBracket == -1)
                throw new ParserRuntimeException("Unable to find starting bracket '('");
            String typeString = FieldType.NextToken(value.Substring(startBracket + 1), null);
            // Index just past the untrimmed type token; the character there must be ','. If the
            // token for 'any(long,42)' is 'long', startBracket is 3 and this is 8, the comma.
            int endTypeString = startBracket + typeString.Length + 1; //add 1 for the bracket on the start
            // Trimmed only after its length has fixed the index, so spaces around the type name
            // still count.
            typeString = typeString.Trim();
            AnyFieldValue af;
            int curIndex;
            // An empty type means 'any()': the default value is used, and the next character must
            // be ')'.
            if (typeString.Length == 0)
            {
                af = this.DefaultValue() ;
                curIndex = endTypeString ;
            }
            else
            {
                if (endTypeString >= value.Length || value[endTypeString] != ',')
                {
                    throw new ParserRuntimeException("Unable to find ',': Expecting any(<type>, <value>) or any()");
                }
                FieldType type = this.eventParser.GetType(typeString);
                if (type == null)
                    throw new ParserRuntimeException("Unable to find type \"" + typeString + "\": types must be registered with the same EventParser as the AnyFieldType object");
                String eVal = FieldType.NextToken(value.Substring(endTypeString + 1), type);                
                af = new AnyFieldValue(type, type.ParseObject(eVal.Trim(), alreadyVisitedObjects));
                // Plus 1 for the comma. For 'any(long,42)' with value token '42', this is 8 + 2 +
                // 1 = 11, the closing ')'.
                curIndex = endTypeString + eVal.Length + 1;
            }
            // Text after the closing ')' is not examined.
            if (curIndex >= value.Length || value[curIndex] != ')')
            {
                throw new ParserRuntimeException("Unable to find terminating bracket ')'");
            }
            return af;
        }
        public override AnyFieldValue DefaultValue(){
            return new AnyFieldValue();
        }
    }
}
