/*
 * Describes dictionary-valued field types. The generic form parses text such as "{k:v,k:v}" into a
 * Dictionary<TKey,TValue> and formats dictionaries back into that shape, handing each key and
 * value to the key and value field types. Cycle detection runs through SetCanContainCyclesRec and
 * DfsVisit, which recurse into the key and value types. When formatting with cyclicRefs, each
 * dictionary is recorded in the shared FieldTypeFormatHelper, so a repeat appearance becomes
 * "@index". The non-generic form wraps a DictionaryFieldType<object,object> bridge built with
 * IDictionary as its class and forwards its formatting, parsing, cycle and registration calls to
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Almevex.Event.Parser
{
	/// <summary>
	/// Represents a field type whose value is a dictionary - i.e. an unordered collection
	/// of keys and values.
	/// </summary> 
    /// <typeparam name="TKey">The type of this dictionary's keys.</typeparam>
    /// <typeparam name="TValue">The type of this dictionary's values.</typeparam>
    public class DictionaryFieldType<TKey, TValue> : ReferenceFieldType<IDictionary<TKey, TValue>>
	{
        /// <summary>
        /// Key and value field types; they parse and format every entry and are walked for cycle
        /// checks and parser registration.
        /// </summary>
        private readonly FieldType keyType;
        private readonly FieldType valueType;

		#region Construction

		/// <summary>Use FieldTypes.Dictionary factory method instead.</summary>
        internal DictionaryFieldType(FieldType<TKey> keyType, FieldType<TValue> valueType)
            : this(keyType, valueType, typeof(IDictionary<TKey, TValue>))
		{
		}

        /// <summary>Use FieldTypes.Dictionary factory method instead.</summary>
        internal DictionaryFieldType(FieldType keyType, FieldType valueType, System.Type clazz)
            : base("dictionary", clazz)
        {
            this.keyType = keyType;
            this.valueType = valueType;
        }

        /// <summary>
        /// Counts entries whether the value implements the generic IDictionary&lt;TKey,TValue&gt;
        /// or only the non-generic IDictionary. Anything else, including null, counts as 0, so
        /// InternalFormat prints "{}" for a null value.
        /// </summary>
        private static int getDictCount(object dict)
        {
            IDictionary<TKey, TValue> gDict = dict as IDictionary<TKey, TValue>;
            if (gDict == null)
            {
                IDictionary oDict = dict as IDictionary;
                if (oDict != null)
                    return oDict.Count;
                else
                    return 0;
            }
            else
                return gDict.Count;
        }
		#endregion

        #region Implementation of base class methods

        /// <summary>
        /// The nodes table acts as a visited set for this walk, and the early return stops endless
        /// recursion when a type refers back to itself. A fresh table passed to DfsVisit decides
        /// whether this type can contain cycles, and only then are the key and value types visited.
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
            keyType.SetCanContainCyclesRec(nodes);
            valueType.SetCanContainCyclesRec(nodes);
        }

        /// <summary>
        /// The dictionary type does not add itself to nodes; it reports a cycle only if the key
        /// type or the value type finds one. Because of short-circuiting, the value type is not
        /// visited once the key type has reported a cycle.
        /// </summary>
        internal override bool DfsVisit(Hashtable nodes)
        {
            return (keyType.DfsVisit(nodes) || valueType.DfsVisit(nodes));             
        }

        /// <summary>
        /// The empty check comes before cycle bookkeeping, so an empty or null dictionary returns
        /// "{}" without using a back-reference index. The capacity allows about 20 characters per
        /// key and per value plus the braces: with 3 entries it is 3*20*2+2 = 122.
        /// </summary>
        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            int dictCount = getDictCount(value);
            if (dictCount == 0)
                return "{}";

            StringBuilder result = new StringBuilder("{", dictCount * 20 * 2 + 2);

            Hashtable objs;
            // A dictionary already seen in this pass is written as "@" plus the index it got
            // first, for example "@0". Otherwise it takes the next index before its entries are
            // formatted, so an entry that refers back to it can resolve to that index.
            if (cyclicRefs)
            {
                objs = fh.GetSelfRefObjects();
                if (objs.ContainsKey(value))
                {
                    return "@" + objs[value];
                }
                objs.Add(value, fh.NextSelfRefIndex());
            }

            // A non-generic IDictionary enumerator yields DictionaryEntry, and a value that is
            // only IDictionary<TKey,TValue> yields KeyValuePair<TKey,TValue>. Both are turned into
            // a DictionaryEntry, and any other element type throws.
            IEnumerator e = (value is IDictionary) ? ((IDictionary)value).GetEnumerator() : ((IEnumerable)value).GetEnumerator();
            bool first = true;
            while (e.MoveNext())
            {
                DictionaryEntry kvp;
                if (e.Current is DictionaryEntry)
                    kvp = (DictionaryEntry)e.Current;
                else if (e.Current is KeyValuePair<TKey, TValue>)
                    kvp = new DictionaryEntry(((KeyValuePair<TKey, TValue>)e.Current).Key, ((KeyValuePair<TKey, TValue>)e.Current).Value);
                else
                    throw new System.Exception("Invalid dictionary entry type: " + e.Current.GetType());

                // Commas go between entries only, giving output such as {a:1,b:2}.
                if (!first)
                    result.Append(",");
                first = false;
                result.Append(keyType.InternalFormat(kvp.Key, fh, cyclicRefs));
                result.Append(':');
                result.Append(valueType.InternalFormat(kvp.Value, fh, cyclicRefs));
            }
            return result.Append("}").ToString();
        }

        /// <summary>
        /// The seenTypes set is shared across the whole recursion, and each type is added before
        /// recursing, so a type is registered once even in recursive type graphs. A type's nested
        /// types are set up before the type itself is registered.
        /// </summary>
        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
            if (!seenTypes.Contains(keyType))
            {
                seenTypes.Add(keyType);
                keyType.SetEventParser(eventParser, seenTypes);
                eventParser.InternalRegisterType(keyType);
            }
            if (!seenTypes.Contains(valueType))
            {
                seenTypes.Add(valueType);
                valueType.SetEventParser(eventParser, seenTypes);
                eventParser.InternalRegisterType(valueType);
            }
        }

        /// <summary>
        /// Null is accepted. Otherwise the runtime type must be assignable to the class given at
        /// construction: IDictionary&lt;TKey,TValue&gt;, or IDictionary for the non-generic bridge.
        /// </summary>
        internal override void assertAssignable(object c, string fieldName)
        {
            if (c != null && !TypeClass.IsAssignableFrom(c.GetType()))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }

        /// <summary>
        /// Starts a fresh visited list, so back references resolve only within this one string.
        /// </summary>
        public override IDictionary<TKey, TValue> Parse(string value)
        {
            return Parse(value, new List<AnyFieldValue>());
        }

        /// <summary>
        /// When HandleRepetitions yields an earlier value, that object is returned as it is and the
        /// text is not parsed again.
        /// </summary>
        internal override IDictionary<TKey, TValue> Parse(string value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            DefinitionCompleted();
            value = value.Trim();

            AnyFieldValue repVal = HandleRepetitions(value, alreadyVisitedObjects);
            if (repVal != null)
            {
                return (IDictionary<TKey, TValue>)repVal.Value;
            }
            else
            {
                int n = value.Length, i = 0;
                string token;

                // After trimming, the text must start with '{' and end with '}'.
                if ((value[0] != '{') || (value[n - 1] != '}'))
                {
                    throw new ParserRuntimeException("DictionaryType: no open/close brace in " + value);
                }
                i = 1;

                IDictionary<TKey, TValue> d = new Dictionary<TKey, TValue>();
                // The new dictionary goes into the visited list before its entries are parsed, so
                // entries that refer back to it can find it.
                alreadyVisitedObjects.Add(new AnyFieldValue(this, d));

                while (i < n && char.IsWhiteSpace(value[i]))
                    i++;
                // Each pass reads a key token, skips whitespace, skips one character (the ':'
                // separator, which is not checked), reads a value token, then skips one more
                // character (',' or the final '}'). For "{1:2, 3:4}" (n=10), i moves
                // 1→2→3→4→5→6→7→8→9→10, and the loop stops. "{}" gives n=2, so the loop never runs
                // and the result is empty.
                while (i < n - 1)
                {
                    token = NextToken(value.Substring(i), keyType);
                    object key = keyType.ParseObject(token, alreadyVisitedObjects);
                    i = i + token.Length;
                    while (i < n && char.IsWhiteSpace(value[i]))
                        i++;
                    i++;
                    while (i < n && char.IsWhiteSpace(value[i]))
                        i++;
                    token = NextToken(value.Substring(i), valueType);
                    // The indexer is used rather than Add, so when a key is repeated the later
                    // value overwrites the earlier one.
                    d[(TKey)key] = (TValue)valueType.ParseObject(token, alreadyVisitedObjects);
                    i = i + token.Length;
                    while (i < n && char.IsWhiteSpace(value[i]))
                        i++;
                    i++;
                    while (i < n && char.IsWhiteSpace(value[i]))
                        i++;
                }

                return d;
            }
        }
        
        /// <summary>
        /// A space is placed before the closing '&gt;' when the value type's name already ends with
        /// '&gt;', so two closing brackets never merge into "&gt;&gt;".
        /// </summary>
        public override string Name
        {
            get
            {
                return base.ToString() + "<" + keyType.Name + ","
                                       + valueType.Name + (valueType.Name.EndsWith(">") ? " >" : ">");
            }
        }

        public override string ToString()
        {
            return string.Format("{0}({1},{2})", base.ToString(), keyType.ToString(), valueType.ToString());
        }

        /// <summary>
        /// Returns a new empty dictionary on each call, so no instance is shared between values.
        /// </summary>
        public override IDictionary<TKey, TValue> DefaultValue()
        {
            return new Dictionary<TKey, TValue>();
        }

        #endregion
    }

    /// <summary>
    /// Represents a field type whose value is a dictionary - i.e. an unordered collection
    /// of keys and values.
    /// </summary>
    /// <remarks>
    /// This version does not provide full type safety, please consider using the 
    /// generic <code>DictionaryFieldType&lt;TKey, TValue&gt;</code> type instead.
    /// </remarks>
    public class DictionaryFieldType : FieldType
    {
        /// <summary>
        /// The bridge carries all parsing and formatting behaviour. keyType and valueType are kept
        /// here only to back the KeyType and ValueType properties.
        /// </summary>
        readonly DictionaryFieldType<object, object> bridge;
        readonly FieldType keyType;
        readonly FieldType valueType;

		#region Construction

		/// <summary>Use FieldTypes.Dictionary factory method instead.</summary>
        public DictionaryFieldType(FieldType keyType, FieldType valueType) : base("dictionary", typeof (IDictionary))
		{
            // The bridge is built with IDictionary as its class, so assertAssignable accepts any
            // non-generic dictionary.
            bridge = new DictionaryFieldType<object, object>(keyType, valueType, typeof(IDictionary));
            this.keyType = keyType;
            this.valueType = valueType;
		}

        /// <summary>Accesses the key type.</summary>
        public FieldType KeyType
        {
            get { return keyType; }
        }

        /// <summary>Accesses the value type.</summary>
        public FieldType ValueType
        {
            get { return valueType; }
        }
		#endregion

        #region Implementation of base class methods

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
        /// Using this method does not provide type information
        /// </summary>
        public IDictionary Parse(string value)
        {
            // Casting through object turns the IDictionary<object,object> into the non-generic
            // interface. A newly parsed result is a Dictionary<object,object>, which implements
            // both interfaces.
            return (IDictionary)(object)bridge.Parse(value);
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
            get
            {
                return bridge.Name;
            }
        }

        public override string ToString()
        {
            return bridge.ToString();
        }

		/// <summary>
		/// Returns a fresh empty Dictionary&lt;object,object&gt; from the bridge on each call.
		/// </summary>
		public override object GetDefaultValue()
		{
			// allows correct hashcode in collections
			return bridge.DefaultValue();
		}
        #endregion

    }
}
