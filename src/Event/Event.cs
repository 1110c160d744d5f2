using System;
using System.Collections;
using Almevex.Util;
using Almevex.Event.Parser;
using System.Collections.Generic;

namespace Almevex.Event
{

    /// <summary>
    /// A class to represent an Almevex event.
    /// 
    /// Example:
    /// <c>using (StreamReader reader = new StreamReader(CommonConstants.TICKERS_TO_APP_INPUT_FILE_NAME)){</c>
    /// <c>    EventReader input = new EventReader(reader);</c>
    /// <c>    ICollection&lt;Event&gt; events = input.GetNextEvents(out timestamp, out finished);</c>
    /// <c>    foreach (Event evt in events)</c>
    /// <c>    {</c>
    /// <c>        Logger.Debug("\t ^" + evt.Text, typeof(Event));</c>
    /// <c>    }</c>
    /// <c>}</c>
    /// </summary>
    public class Event
    {
        /// <value>The logger configuration.</value>
        private static readonly Logger LOGGER = Logger.GetLogger(typeof(Event));

        /// <value>Member data for Text.</value>
        private string _text;

        /// <value>Member data for Channel.</value>
        private string _channel;

        /// <value>Member data for Time Stamp.</value>
        private double _time;

        /// <value>Used internally to hold the EventType name.</value>
        private String _name;

        /// <value>Used internally to hold EventType.</value>
        private EventType _eventType = null;

        /// <value>Used internally for holding an EventParser instance.
        ///         This allows the user to override the default EventParser.
        ///         For normal use cases the EventType needs to have been parsed with the EventParser.DefaultParser.
        /// </value>
        private EventParser _eventParser = null;

        /// <value>Used internally in order to lazy parse the Event.</value>
        private bool _initialized = false;

        /// <value>Used internally to hold the event's field values.</value>
        private IDictionary<string,Object> _fields;

        /// <value>The Event in String form.</value>
        public String Text { get {
                // Once an EventType is known, the text is rebuilt from the current field values on
                // every read, so SetField changes show up here. An event built from a string and
                // never parsed returns its original string unchanged.
                if (_eventType != null)
                {
                    // keep the text version updated
                    _text=_eventType.Format(this);
                }
                return this._text; } }

        /// <value>The Event Channel or "" if not yet set.</value>
        public String Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <value>The Event Time Stamp or -1 if not yet set.</value>
        public double Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <value>The Event Type Name or null if not yet determined.</value>
        /// <example>
        /// "StreamSelector" for <c>"StreamSelector(com.apamax.spedge.domain.Ticker,Ref:1)"</c>
        /// </example>
        public String Name { get {
                // Only the type name is pulled from the text, without a full parse. A successful
                // result is cached; a null one is not, so each later read tries again and logs the
                // warning again.
                if (_name == null && _text != null)
                {
                    _name = EventParser.GetTypeName(_text);
                    if (_name == null)
                    {
                        LOGGER.Warn("Event.GetName(): eventString \"" + _text + "\" is invalid");
                    }
                }
                return _name;
                } }

        /// <value>Constructor for Event.</value>
        public Event(String eventString)
        {
            _text = eventString;
            _channel = "";
            _initialized = false;
        }

        /// <value>Constructor for Event.</value>
        public Event(String eventString, String channel)
        {
            _text = eventString;
            _channel = channel;
            _initialized = false;
        }

        /// <value>Constructor for Event.</value>
        public Event(String eventString, String channel, double time)
        {
            _text = eventString;
            _channel = channel;
            _time = time;
            _initialized = false;
        }

        /// <value>Constructor for Event.</value>
        public Event(EventType eventType)
        {
            // Starts already initialized with an empty field map, so Initialize never parses.
            // Fields that were never set come back as type defaults. _text stays null until Text
            // formats the event.
            _name = eventType.Name;
            _fields = new Dictionary<string,object>();
            _eventType = eventType;
            _initialized = true;
            _channel = "";
        }

        /// <value>Gets the type of the event.</value>
        /// <example>
        /// StreamSelector(type Stream, type Ref)
        ///   where:
        ///     getName() returns "StreamSelector"
        ///     getFields() returns an IDictionary containing "Ref"->"1"
        /// </example>
        public virtual EventType EventType { get {
                // A parse failure is logged and swallowed here, and null is returned. Initialize
                // only sets _initialized after a successful parse, so the next access parses
                // again.
                if (!_initialized)
                {
                    try
                    {
                        Initialize();
                    }
                    catch (ParserRuntimeException e)
                    {
                        LOGGER.WarnWithDebugStackTrace("Event.EventType exception: ", e);
                    }
                }
                return _eventType;
                } }

        /// <returns>Returns the text of this event.</returns>
        public override String ToString()
        {
            return Text;
        }

        /// <summary>
        /// Allow users to utilize a custom EventParser in order to utilize
        /// a subset of the event type's definition.
        /// </summary>
        /// <param name="eventParser"></param>
        public virtual void SetEventParser(EventParser eventParser)
        {
            // A null parser is rejected with a log entry and the previous one is kept. The parser
            // only matters if it is set before the first parse, because Initialize runs the parse
            // once.
            if(eventParser != null)
            {
                _eventParser = eventParser;
            }
            else
            {
                LOGGER.Error("Event.SetEventParser() - eventParser parameter cannot be null");
            }
        }

        /// <summary>
        /// Method to set a field of the event.
		/// </summary>
        ///
        /// <param name="name">        field name</param>
        /// <param name="value">       field value</param>
        /// 
        /// <exception cref="ParserRuntimeException">if <c>name</c> doesn't exist for this event or the value is not assignable to the field.</exception>
        public void SetField(String name, Object value)
        {            
            if (name == null)
            {
                throw new ParserRuntimeException("Event.SetField() - name cannot be null");
            }

            // The lazy parse can throw ParserRuntimeException from here.
            if (!_initialized)
            {
                Initialize();
            }

            // _fields is null only when the text was null or empty, so every name is rejected for
            // such an event.
            if (_fields != null)
            {                
                Field field = _eventType.GetField(name);
                if(null == field)
                    throw new ParserRuntimeException("Invalid field name \"" + name + "\" for event of type \"" + _eventType.Name + "\"");
                // Null is never stored; it is replaced by the field type's default, e.g. false for
                // a boolean field.
                if (value == null)
                {
                    value = field.Type.GetDefaultValue();
                }
                else
                {
                    field.Type.assertAssignable(value, name);
                }
                _fields[name] = value;
            }
            else
            {
                throw new ParserRuntimeException("Invalid field name \"" + name + "\" for event \"" + Text + "\"");
            }
        }

        /// <summary>
        /// Sets the value of the specified field on this event. The new value must be of an
        /// appropriate type for the field, otherwise a ParserRuntimeException
        /// will be raised.
        /// </summary>        
        /// <param name="fieldDefinition">is the definition of the field to set.</param>
        /// <param name="value">is the new value</param>
        public Event SetField<V>(Field<V> fieldDefinition, V value)
        {
            // Forwards by name, so the same type checks as the untyped SetField apply.
            SetField(fieldDefinition.Name, value);
            return this;
        }

        /// <summary>
        /// Sets the value of the specified field on this event. The new value must be of an
        /// appropriate type for the field, otherwise a ParserRuntimeException
        /// will be raised.
        /// </summary>        
        /// <param name="fieldName">is the name of the event field to set.</param>
        /// <param name="fieldType">is the type of the event field to set.</param>
        /// <param name="value">is the new value</param>
        public Event SetField<V>(String fieldName, FieldType<V> fieldType, V value)
        {
            // fieldType is only used to infer V; the check is done against the event type's own
            // field definition.
            SetField(fieldName, value);
            return this;
        }

        /// <summary>
        /// Gets the value of the specified scalar field. Must not be called for LISTVALUED field
        /// types. Any necessary conversion or error checking will be performed.
        /// </summary>        
        /// <param name="name">the name of the event field to get</param>
        public Object GetField(String name)
        {
            if (name == null)
            {
                throw new ParserRuntimeException("Field name cannot be null");
            }

            if (!_initialized)
            {
                Initialize();
            }

            if (_fields != null)
            {
                Object value = null;
                // A missing entry and a stored null are treated alike. Both are replaced by the
                // default, which is then cached in the map, so FieldsMap includes it afterwards.
                if (_fields.ContainsKey(name))
                {
                    value = _fields[name];
                }
                if (value == null)
                {
                    Field field = _eventType.GetField(name);
                    if (field != null)
                    {
                        FieldType fieldType = field.Type;
                        value = fieldType.GetDefaultValue();
                        if (_fields.ContainsKey(name))
                        {
                            _fields[name] = value;
                        }
                        else
                        {
                            _fields.Add(name, value);
                        }
                    }
                    else
                    {
                        throw new ParserRuntimeException("Invalid field name \"" + name + "\" for event of type \"" + _eventType.Name + "\"");
                    }
                }
                return value;
            }
            else
            {
                throw new ParserRuntimeException("Invalid field name \"" + name + "\" for event \"" + Text + "\"");
            }
        }

        /// <summary>
        /// Gets the value for the specified scalar field. Performs an unsafe cast to the specified
        /// type based on the supplied field definition. Must not be called for LISTVALUED field
        /// types.
        /// </summary>        
        /// <example><c>int ref = event.GetField(StreamSelectorEventType.REFERENCE)</c></example>
        public T GetField<T>(Field<T> fieldDefinition)
        {
            return GetField(fieldDefinition.Name, fieldDefinition.Type);
        }

        /// <summary>
        /// Gets the value for the specified scalar field. Performs an unsafe cast to the specified
        /// type. Used internally when retrieving fields from Event instances.
        /// Must not be called for LISTVALUED field types.
        /// </summary>
        ///
        /// <param name="fieldName">      name of the field</param>
        /// <param name="fieldType">      type of the field</param> 
        public T GetField<T>(String fieldName, FieldType<T> fieldType)
        {
            // The only check is the runtime cast, so a stored value of another type throws
            // InvalidCastException. For example, a decimal field may hold a decimal or a string,
            // because its assertAssignable accepts those.
            return (T)GetField(fieldName);
        }

        /// <summary>
        /// Returns all of the fields that have been set on this event.
        /// </summary>
        /// <returns>the name/value pairs of event values</returns>
        public virtual IDictionary<string, object> FieldsMap
        {
            get
            {
                if (!_initialized)
                {
                    Initialize();
                }
                //See if we have more fields in the event string than are in the event type.
                if (_eventType != null && _fields != null && _eventType.FieldNames.Count != _fields.Count)
                {
                    foreach (string fieldName in _eventType.FieldNames)
                    {
                        if (!_fields.ContainsKey(fieldName))
                        {
                            _fields.Add(fieldName, _eventType.GetField(fieldName).Type.GetDefaultValue());
                        }
                    }
                }
                // This is the internal dictionary itself, so writes to it skip the type checks in
                // SetField.
                return _fields;
            }
        }

        /// <summary>
        /// Initialize the event so that information on the name, type, and fields can be obtained
        /// like normal. This method parses the event upon first request, hence event initialization
        /// is kept to a minimum until necessary.
        /// Thread Safety - This method is thread safe.  
        /// </summary>
        private void Initialize()
        {
            // Double-checked flag under the instance lock, so concurrent first accesses parse only
            // once.
            lock (this)
            {
                if (!_initialized)
                {
                    String curText = _text;
                    // Null or empty text is marked initialized without parsing, which leaves
                    // _fields and _eventType null.
                    if (curText != null && curText.Length > 0)
                    {
                        // If the parse throws, _fields is left as this empty map while
                        // _initialized stays false.
                        _fields=new Dictionary<string,object>();
                        try
                        {
                            // The default parser is chosen only at the first parse, so a parser
                            // set earlier through SetEventParser takes precedence.
                            if(_eventParser == null)
                                _eventParser = EventParser.DefaultParser;

                            Event parsedEvent = _eventParser.Parse(curText);
                            if (parsedEvent == null)
                                    throw new ParserRuntimeException("Error while parsing - " + curText);
                            
                            // Takes over the parsed instance's dictionary rather than copying its
                            // entries.
                            _fields = parsedEvent._fields;
                            _name = parsedEvent._name;
                            _eventType = parsedEvent._eventType;
                        }
                        catch (Exception x)
                        {		// This wasn't a pretty object.
                            // Every failure is rewrapped with the text, including the null-result
                            // exception thrown just above.
                            throw new ParserRuntimeException("Error while parsing - " + curText + ": " + x.Message, x);
                        }
                    }
                    // Reached only after a successful parse or for empty text.
                    _initialized = true;
                }
            }
        }
    }
}
