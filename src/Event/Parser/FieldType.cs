using System;
using System.Collections;
using System.Collections.Generic;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// This abstract class represents the FieldType constructs in Almevex.  A field type 
    /// instance is used to contain a field of an Almevex type and a set of methods
    /// which operate on a field type.  For example, one can use methods to determine if
    /// a field value of a certain datatype is legal or not.  Another use is to determine
    /// if a set of ObjxectFieldValue assignments are completed and can be written to event.
    /// 
    /// There are 11 FieldTypes listed below and can be found on their respective classes.
    /// There are 3 types of fileds in Almevex:
    ///     PRIMITIVE       -   This class is responsible for converting from object
    ///                         datatypes to Almevex PRIMITIVE datatypes.  Instances
    ///                         of PrimitiveFieldType are object immutable.
    ///     REFERENCE       -   This class is responsible for converting from object
    ///                         datatypes to Almevex REFERENCE datatypes.  Instances
    ///                         of ReferenceFieldType are mutable.
    ///     LIST            -   This class is responsible for converting from object
    ///                         datatypes to Almevex LIST_VALUED datatypes.  Instances
    ///                         of ListFieldType are mutable.
    ///                             
    /// </summary>
    public abstract class FieldType
    {
        readonly String _typeName;

        readonly Type _clazz;

        private bool canContainCycles;

        /// <summary>
        /// A helper is passed only when the type can contain cycles; otherwise fh is null.
        /// </summary>
        internal abstract String InternalFormat(Object value, FieldTypeFormatHelper fh, bool cyclicRefs); 
        
        public abstract Object ParseObject(String value);

        internal abstract void assertAssignable(object c, String fieldName);

        public abstract object GetDefaultValue();
        
        public virtual String Name
        {
            get { return _typeName; }
        }
 
        public Type TypeClass
        {
            get { return _clazz;}
        }

        /// <summary>
        /// Set by the first Format call; the cycle analysis then runs at most once.
        /// </summary>
        internal Boolean completedDefinition = false;

        protected FieldType(String typeName, Type clazz)
        {
            _typeName = typeName;
            _clazz = clazz;
            this.canContainCycles = false;
        }
       
        public virtual String Format(Object value)
        {
            DefinitionCompleted() ;
            // The cycle flag is read only after DefinitionCompleted has run the recursive
            // analysis.
            return InternalFormat(value, canContainCycles ? new FieldTypeFormatHelper() : null, canContainCycles);
        }

        internal void SetCanContainCycles(Boolean v)
        {
            this.canContainCycles = v;
        }

        internal virtual void SetCanContainCyclesRec(Hashtable nodes){}

        internal void DefinitionCompleted(){
            if(!completedDefinition){
                this.completedDefinition = true;
                SetCanContainCyclesRec( new Hashtable());
            }
        }
        
        internal virtual Boolean DfsVisit(Hashtable nodes)
        {
            return false;
        }

        /// <summary>
        /// The default ignores the visited list; FieldType&lt;T&gt; routes it to its typed Parse
        /// overload instead.
        /// </summary>
        internal virtual Object ParseObject(String value, List<AnyFieldValue> alreadyVisitedObjects){
            return ParseObject(value);
        }

        internal static AnyFieldValue HandleRepetitions(String value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            String val = HandlePositionalToken(value);
            if (val == null)
            {
                return null;
            }
            int index = Int32.Parse(val.Substring(1));
            if (index < 0 || index >= alreadyVisitedObjects.Count)
            {
                throw new ParserRuntimeException("Unexpected position " + val);
            }
            return alreadyVisitedObjects[index];
        }

        internal static String HandlePositionalToken(String eventString)
        {
            int eventStrLen = eventString.Length;
            int curOffset = 0;
            while (curOffset < eventStrLen)
            {
                char c = eventString[curOffset];
                if (Char.IsWhiteSpace(c))
                {
                    //continue to next offset
                }
                else if (c == '@')
                {

                    int anchrPos = curOffset;
                    curOffset++;
                    while (curOffset < eventStrLen)
                    {
                        char cVal = eventString[curOffset];
                        if (!Char.IsDigit(cVal))
                        {
                            return eventString.Substring(anchrPos, curOffset - anchrPos);
                        }
                        curOffset++;
                    }
                    return eventString.Substring(anchrPos);
                }
                else { 
                    return null;
                }
                curOffset++;
            }
            return null;
        }

        /// <summary>
        /// Iterate through an event String and return the next field.  Stop at closing brackets if "," is counted.
        /// 
        /// Ex. String("foo") will return "foo" NOT "foo")
        /// 		long[,]<[2,3],[4,5]> will return "[,]<[2,3],[4, 5]>"
        /// An appropriate exception will be raised if a closing bracket appears when no enclosing bracket is expected.
        /// </summary>
        /// <param name="eventString">is the event string to parse field values from.</param>
        ///
        /// <returns>Returns the next event field as a string.</returns>
        ///
        /// <exception cref="ParserRuntimeException">
        ///    If a parse failure occurs.
        /// </exception>
        internal static String NextToken(String eventString, FieldType type)
        {
            String val = HandlePositionalToken(eventString);
            if (val != null)
            {
                return val;
            }

            // A depth below zero means a closer of the enclosing composite was reached, e.g. "5)"
            // yields "5".
            int brackCnt = 0;
            int curOffset = 0;
            Boolean escapeStr = false;
            Boolean prevBackSlash = false; //Need to know if there was a prev backslash in '".'

            // Stops at ',' or ':' only outside quotes and at depth zero, so "[1,2],3" yields
            // "[1,2]".
            while (curOffset < eventString.Length && brackCnt >= 0 && (!((eventString[curOffset] == ',' || eventString[curOffset] == ':') && !escapeStr) || brackCnt > 0))
            {
                char c = eventString[curOffset];
                if (escapeStr)
                {
                    // The character after a backslash is skipped, so an escaped quote does not end
                    // the string.
                    if (prevBackSlash)
                    {
                        prevBackSlash = false;
                    }
                    else if (c == '\\')
                    {
                        prevBackSlash = true;
                    }
                    else if (c == '"')
                    {
                        escapeStr = false;
                        // this is a workaround for backwards-incompatibility with
                        // the regular parser; string types with no terminator should only parse up
                        // until the first ',' .... except that the parser needs to be able to parse regular strings
                        // that are inside composite types, such as dictionaries
                        //
                        // NOTE: we've now introduced a backwards-compatibility problem with the old CDP parser,
                        // by allowing a one line event to parse a newline, and have it be part of the earlier
                        // event. Anyone using a raw TCP connection to generate events and feed them into 
                        // a CDP will need to set "trim whitespace on receipt" to ensure the CDP Parser
                        // interprets the incoming events correctly.
                        if (type is StringFieldType)
                        {
                            return eventString.Substring(0, curOffset + 1);
                        }
                    }
                }
                else
                {
                    if(c == '(' || c == '[' || c == '{'  || c == '<')
                        brackCnt++;
                    else if(c == ')' || c == ']' || c == '}' || c == '>')
                        brackCnt--;
                    else if (c == '"')
                        escapeStr = true;
                }
                curOffset++;
            }
            // Steps back so the unmatched closer stays in the input for the caller.
            if (brackCnt < 0)
                curOffset--;

            // An unterminated quoted string is an error rather than a token that runs to the end
            // of input.
            if (escapeStr)
                throw new ParserRuntimeException("Unexpected end of String");

            return eventString.Substring(0, curOffset);
        }

        public override String ToString()
        {
            return _typeName;
        }

        /// <summary>
        /// Does nothing by default; composite types can override it to pass the parser on, using
        /// seenTypes.
        /// </summary>
        internal virtual void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
        }
    }
}
