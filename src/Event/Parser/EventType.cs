/*
 * Describes an event type: a name plus an ordered set of named fields, each with its own field
 * type. It converts Event objects to and from text of the form "name(v1,v2,...)". Field order
 * follows insertion into an ordered dictionary and fixes the order in which values are written and
 * read, and duplicate field names are rejected. Each field's formatting and parsing is handed to
 * that field's type, with the shared FieldTypeFormatHelper or visited list carrying back
 * references. Adding a field clears completedDefinition, SetCanContainCyclesRec sets it again, and
 * Parse calls DefinitionCompleted before reading any text.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using Almevex.Util;

namespace Almevex.Event.Parser
{
	/// <summary> Provides an implementation of <code>EventType</code> based on <code>HashTables</code>
	/// 
	/// </summary>
	public class EventType : ReferenceFieldType<Event>
	{
		private string name;
        /// <summary>
        /// Keyed by field name with Field values. Insertion order is kept, and it is the positional
        /// order of values in the text form.
        /// </summary>
        private System.Collections.Specialized.IOrderedDictionary fieldMap;

		/// <summary>
        /// Create an event type with a list of fields.
		/// </summary>
		public EventType(String name, params Field[] fields) : base(name, typeof(Event))
		{
            fieldMap = new System.Collections.Specialized.OrderedDictionary();
			this.name = name;

			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
                    // OrderedDictionary.Add throws ArgumentException on a duplicate key, which is
                    // reported here as a ParserRuntimeException naming the field. A null fields
                    // array gives a type with no fields.
                    try
                    {
                        fieldMap.Add(fields[i].Name, fields[i]);
                    }
                    catch (ArgumentException)
                    {
                        throw new ParserRuntimeException("Invalid event type definition for \"" + name + "\" - contains duplicate event field \"" + fields[i].Name + "\"");
                    }

				}
			}
		}

        internal override void SetCanContainCyclesRec(Hashtable nodes)
        {
            completedDefinition = true;
            // Do not try and put typeClass in the list of nodes, as it interferes with the internalFormat method below.

            if (nodes.ContainsKey(this))
            {
                return;
            }
            nodes.Add(this, true);
            // A fresh table passed to DfsVisit decides whether this type can contain cycles. The
            // field types are then walked with the shared nodes table, so each type is visited
            // once.
            SetCanContainCycles(DfsVisit(new Hashtable()));
            foreach (DictionaryEntry fieldEntry in fieldMap)
            {
                ((Field)fieldEntry.Value).Type.SetCanContainCyclesRec(nodes);
            }
        }

        /// <summary>
        /// Path-based search: the type adds itself, reports a cycle if a field type leads back to
        /// it, and removes itself on the way out. A type reached along two separate paths is
        /// therefore not counted as a cycle. Example: event A with a field of type A meets itself
        /// again and returns true.
        /// </summary>
        internal override bool DfsVisit(Hashtable nodes)
        {
            if (nodes.ContainsKey(this))
            {
                return true;
            }
            nodes.Add(this, true);
            foreach (DictionaryEntry fieldEntry in fieldMap)
            {
                if (((Field)fieldEntry.Value).Type.DfsVisit(nodes))
                    return true;
            }
            nodes.Remove(this);
            return false; 
        }

        /// <summary>
        /// Builds a new read-only copy in field order on each call, so fields added later do not
        /// appear in a collection already returned.
        /// </summary>
        public ReadOnlyCollection<string> FieldNames
        {
            get
            {
                List<string> tmp = new List<string>();
                foreach (string nm in fieldMap.Keys)
                    tmp.Add(nm);
                return new ReadOnlyCollection<string>(tmp);
            }
        }

        /// <summary>
        /// completedDefinition is cleared only after the Add succeeds, so cycle information is
        /// worked out again before the next parse.
        /// </summary>
        public void AddField(Field field)
        {
            try
            {
                fieldMap.Add(field.Name, field);
                completedDefinition = false;
            }
            catch (ArgumentException)
            {
                throw new ParserRuntimeException("Invalid event type definition for \"" + name + "\" - cannot add duplicate event field \"" + field.Name + "\"");
            }
        }

        public void AddField(string name, FieldType fieldType)
        {            
            AddField(new Field(name, fieldType));
        }

        /// <summary>
        /// The OrderedDictionary indexer returns null for a name that is not present.
        /// </summary>
        public Field GetField(string fieldName)
        {
            return (Field)fieldMap[fieldName];
        }

        /// <summary>
        /// True only when a field with this name exists and the given type is an instance of the
        /// stored field type's runtime class. Only classes are compared, so for example two
        /// non-generic DictionaryFieldType instances with different key types match.
        /// </summary>
        public bool FieldExists(string fieldName, FieldType fieldType)
        {
            Field field = (Field)fieldMap[fieldName];
            if (field != null)
            {                
               return field.Type.GetType().IsInstanceOfType(fieldType);
            }
            return false;
        }

        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {                       
            Hashtable objs;
            if (cyclicRefs)
            {
                objs = fh.GetSelfRefObjects();
                if (value != null)
                {
                    if (objs.ContainsKey(value))
                    {
                        return "@" + objs[value];
                    }
                    objs.Add(value, fh.NextSelfRefIndex());
                }
                else
                {
                    fh.NextSelfRefIndex();
                }
            }

            StringBuilder result = new StringBuilder(name);
            result.Append("(");
            // A null or non-Event value formats every field from null, so each field type writes
            // its own null form. Example: type "Tick" with an integer and a float field gives
            // "Tick(0,0.0)".
            Event typedEvent = value is Event ? (Event)value : null;
            Field field = null;
            object fieldValue;
            foreach (DictionaryEntry fieldEntry in fieldMap)
            {
                field = (Field)fieldEntry.Value;
                fieldValue = (typedEvent != null) ? typedEvent.GetField(field.Name) : null;  
                result.Append(field.Type.InternalFormat(fieldValue, fh, cyclicRefs));
                result.Append(",");
            }
            // Drops the trailing comma. A type with no fields produces "name()".
            if (fieldMap.Count > 0)
            {
                result.Remove(result.Length - 1, 1);
            }
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Registers each field's type once, using the seenTypes set shared across the recursion. A
        /// type's nested types are set up before it is registered.
        /// </summary>
        internal override void SetEventParser(EventParser eventParser, HashSet<FieldType> seenTypes)
        {
			FieldType fieldType;
            foreach (DictionaryEntry fieldEntry in fieldMap)
            {
                fieldType = ((Field)fieldEntry.Value).Type;           
                if (!seenTypes.Contains(fieldType))
                {
				    seenTypes.Add(fieldType);
                    fieldType.SetEventParser(eventParser, seenTypes);
                    eventParser.InternalRegisterType(fieldType);
                }
            }
		}

        /// <summary>
        /// Null is accepted; otherwise the runtime type must be assignable to Event.
        /// </summary>
        internal override void assertAssignable(object c, string fieldName)
        {
            if (c != null && !TypeClass.IsAssignableFrom(c.GetType()))
            {
				throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
			}
        }

        public override Event Parse(string value)
        {
            return Parse(value, new List<AnyFieldValue>());
        }

        /// <summary>
        /// The repetition check runs on the untrimmed text, and only then is the string trimmed for
        /// parsing.
        /// </summary>
        internal override Event Parse(string value, List<AnyFieldValue> alreadyVisitedObjects)
        {
            DefinitionCompleted();

            AnyFieldValue repVal = HandleRepetitions(value, alreadyVisitedObjects);
            if (repVal != null)
            {
                return (Event)repVal.Value;
            }
            else
            {
                string parseStr = value.Trim(), token;
                int n = parseStr.Length, i;

                i = parseStr.IndexOf('(');
                if (i == -1)
                {
                    throw new ParserRuntimeException("Event Type " + name + ": Could not find first (");
                }

                // The text before '(' must equal this type's name exactly, after trimming, so
                // "Tick (" passes but "tick(" does not.
                String typeStr = parseStr.Substring(0, i).Trim();
                if (!typeStr.Equals(name))
                {
                    throw new ParserRuntimeException("Event Type " + name + ": Incorrect type name \"" + typeStr + "\"");
                }
                Event typedEvent = new Event(this);
                // The event is listed as visited before its fields are parsed, so a field that
                // refers back to it can resolve.
                alreadyVisitedObjects.Add(new AnyFieldValue(this, typedEvent));
                i++;
                while (i < n && char.IsWhiteSpace(parseStr[i]))
                    i++;
                FieldType fieldType;
                // Fields are read in order. After each value, the next non-space character must be
                // ',' or ')' and is skipped. For "Tick(1, 2.5)", i goes from 5 to 6 (the ','),
                // then 7, then 8, then 11 (the ')'), and then to 12.
                foreach (DictionaryEntry fieldEntry in fieldMap)
                {
                    if (!(i < parseStr.Length))
                    {
                        throw new ParserRuntimeException("Failed parsing - unexpected end of event string: \"" + parseStr + "\"");
                    }
                    fieldType = ((Field)fieldEntry.Value).Type;
                    token = NextToken(parseStr.Substring(i), fieldType);
                    typedEvent.SetField(((Field)fieldEntry.Value).Name, fieldType.ParseObject(token, alreadyVisitedObjects));
                    i = i + token.Length;
                    while (i < n && char.IsWhiteSpace(parseStr[i]))
                        i++;
                    if (!(i < n))
                    {
                        throw new ParserRuntimeException("Failed parsing - unexpected end of event string: \"" + parseStr + "\"");
                    }
                    if ((parseStr[i] == ',') || (parseStr[i] == ')'))
                    {
                        i++;
                    }
                    else
                    {
                        throw new ParserRuntimeException("Failed parsing event string \"" + parseStr + "\"");
                    }

                    while (i < n && char.IsWhiteSpace(parseStr[i]))
                        i++;
                }

                // Once the fields are read, any remaining text must be just ")". Text beyond that
                // makes the parse fail.
                if ((fieldMap.Count > 0) && i < parseStr.Length && !parseStr.Substring(i).Trim().Equals(")"))
                {
                    throw new ParserRuntimeException("Failed parsing event string \"" + parseStr + "\"");
                }
                return typedEvent;
            }
        }

		/// <summary>
		/// True for another EventType with the same name whose FieldExists accepts every field of
		/// this type. Only this type's fields are checked, so extra fields on the other type do not
		/// affect the result.
		/// </summary>
		public override bool Equals(object obj) 
		{
			EventType o = obj as EventType;

			if (o!=null && o.Name.Equals(name)) 
			{
				foreach (DictionaryEntry fieldEntry in fieldMap)
				{
					if (!o.FieldExists((string)fieldEntry.Key, ((Field)fieldEntry.Value).Type))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode() 
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Gives the name followed by the field names in field order.
		/// </summary>
		public override string ToString() 
		{
			return name + CollectionHelper.ToAlmevexString(FieldNames);
		}

        /// <summary>
        /// A new Event of this type on each call.
        /// </summary>
        public override Event DefaultValue()
        {
            return new Event(this);
        }
	}
}
