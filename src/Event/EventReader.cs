using System;
using System.Collections.Generic;
using System.IO;
using Almevex.Event.Parser;

namespace Almevex.Event
{
    /// <summary>
    /// EventReader is responsible for reading a set of Almevex formatted events
    /// from a Stream.  The events are stored in a collection and can be retrieved
    /// using the GetNextEvents() method.
    /// 
    /// By default the general Almevex compiler parser (ObjootParser) is 
    /// used.  This parser has fairly lenient syntax (for example, it doesn't
    /// know about the particular fields of particular event types).
    /// 
    /// This provides a convenience routine for parsing events from an input digester.  
    /// Other methods exist on this class for obtaining the collection of the type of event
    /// from the underlying files as well as reseting and closing functionality.  These
    /// routines will throw <c>EventParserException</c>s if the methods are not
    /// not called in the correct order.
    /// 
    /// Note that all of these routines will throw the unchecked exception 
    /// ParserRuntimeException in the event of problems parsing the events well
    /// as calls out of order.
    /// 
    /// Example:
    /// 
    ///   FileReader reader = new FileReader(CommonConstants.TICKERS_TO_APP_INPUT_FILE_NAME);
    ///   EventReader input = new EventReader(reader);
    ///   Collection events = input.getNextEvents();
    ///   Iterator iter = events.iterator();
    ///   for (int i=0;i&lt;events.size();i++) {
    ///       ObjootEvent evt = (ObjootEvent)iter.next();
    ///       System.out.println("^" + evt.getText());
    ///   }
    /// </summary>
    class EventReader
    {
        /// <value>bufferedReader.</value>
        private CommentStripper _bufferedReader = null;

        /// <value>Line.</value>
        internal String _line = null;

        /// <value>First!</value>
        internal bool _first = false;

        /// <summary>
        /// Constructor for the EventReader.
        /// </summary>
        /// <param name="source">is the reader to read the events from.</param>
        public EventReader(StreamReader source)
        {
            _bufferedReader = new CommentStripper(source);
        }

        /// <summary>
        /// Returns a list of events parsed (in order) from the input stream. 
        /// </summary>
        /// <param name="timestampHolder">on exit from this method, holds the value of the timestamp
        /// of the batch, or long.MinValue</param>
        /// <param name="finishedHolder">on exit from this method, indicates whether an error occurred;
        /// its value is valid even if a ParserRuntimeException was thrown</param>
        /// <returns>A list of events parsed (in order) from the input stream</returns>
        /// <exception cref="ParserRuntimeException">if a parse failure occurs</exception>
        public virtual ICollection<Event> GetNextEvents(out long timestampHolder, out bool finishedHolder)
        {
            // Input comes in two kinds. A plain line is returned alone as a one-event list. A
            // BATCH line is followed by events up to the next BATCH line or the end of input.
            // finishedHolder becomes true only when input runs out with nothing collected in this
            // call. So the call that returns the last events reports false, and the next call
            // reports true with an empty list.
            List<Event> events = new List<Event>();
            timestampHolder = long.MinValue;
            finishedHolder = false;

            // _first true means _line already holds an unconsumed line, such as a BATCH line left
            // by the previous call. Only otherwise is a fresh line read.
            if (!_first)
            {
                try
                {
                    _line = _bufferedReader.ReadLine();
                    if (_line == null)
                    {
                        finishedHolder= (events.Count==0);
                    }
                	else
                	{
                		_line = _line.Trim();
                	}
                }
                catch (IOException)
                {
                    finishedHolder = (events.Count == 0);
                    // A read error is treated like the end of input.
                    _line = null;
                }
                _first = true;
            }

            do
            {
                // Blank lines and lines starting with '#' are skipped before anything is parsed.
                if (_line == null || _line.Length == 0 || _line[0] == '#')
                {
                    //Skip to next line
                    try
                    {
                        _line = _bufferedReader.ReadLine();
                        if (_line == null)
                        {
                            finishedHolder = (events.Count==0);
                        }
                        else
                        {
                            _line = _line.Trim();
                        }
                    }
                    catch (IOException)
                    {
                        finishedHolder = (events.Count == 0);
                        _line = null;
                    }
                }
                else if (_line.StartsWith("BATCH") && (_line.Length == 5 || Char.IsWhiteSpace(_line[5])))
                {
                    // BATCH line
                    if (_line.Length > 5)
                    {
                        // 'BATCH' must be followed by whitespace or end of line, so 'BATCHED' is
                        // an event. Any text after it must be a whole number: 'BATCH 1500' sets
                        // the timestamp to 1500, and anything else makes Int64.Parse throw.
                        timestampHolder = Int64.Parse(_line.Substring(5).Trim());
                    }
                    do
                    {
                        try
                        {
                            _line = _bufferedReader.ReadLine();
                            if (_line == null)
                            {
                                finishedHolder = (events.Count==0);
                            }
                        	else
                        	{
                        		_line = _line.Trim();
                        	}
                        }
                        catch (IOException)
                        {
                            finishedHolder = (events.Count==0);
                            _line = null;
                        }
                        if (_line == null || _line.Length == 0 || _line[0] == '#')
                        {
                            // continue goes to the loop test, so a null line ends both loops and
                            // the batch gathered so far is returned.
                            continue;
                        }
                        else if (_line.StartsWith("BATCH") && 
                            (_line.Length == 5 || Char.IsWhiteSpace(_line[5])))
                        {
                            // The next BATCH line stays in _line and _first stays true, so the
                            // following call starts that batch without reading it again.
                            return events;
                        }
                        else
                        {
                            _line = _line.Trim();
                            if (_line.Length==0)
                            {
                                continue;
                            }
                            events.Add(new Event(_line));
                        }
                    } while (_line != null);
                }
                else
                {
                    _line = _line.Trim();
                    if (_line.Length == 0)
                    {
                        continue;
                    }
                    // This line is consumed, so the next call must read a new one.
                    _first = false;
                    events.Add(new Event(_line));
                    return events;
                }
            } while (_line != null);

            return events;
        }

        /// <summary>
        /// This inner class exists for the sole purpose of skipping comments.
        /// </summary>
        private class CommentStripper
        {
            /// <value>Stream.</value>
            internal StreamReader stream;

            private long lineNumber = 0;
            public virtual long LineNumber
            {
                get { return this.lineNumber; }
                set { this.lineNumber = value; }
            }

            /// <summary>
            /// The Constructor for the CommentStripper.
            /// </summary>
            public CommentStripper(StreamReader s)
            {
                stream = s;
            }

            public virtual String ReadLine()
            {
                var commented = false;
                // String-literal state lasts across the physical lines of one call but restarts on
                // each call.
                var strLiteral = false;
                String line = null;
                var strippedLine = new System.Text.StringBuilder();

                while ((strippedLine.Length == 0) || commented)
                {
                    line = stream.ReadLine();
                    // Counted before the null test, so the read that hits the end of input is
                    // counted too.
                    lineNumber++;

                    if (line == null)
                    {
                        break;
                    }

                    var i = 0;
                    var lineComment = false;
                    var prevBackSlash = false; //Need to know if there was a prev backslash in '".'
                    while (i < line.Length)
                    {
                        // Remember you might be at the end of the string.
                        char first = line[i];
                        char second = ((i + 1 < line.Length) ? line[i + 1] : '\0');
                        var prevBackSlashNext = false;
                        switch (first) { 

                            // String Literals
                            case '"':
                                if (!(commented || lineComment))
                                {
                                    if (!prevBackSlash)
                                    {
                                        strLiteral = !strLiteral;
                                    }
                                    strippedLine.Append(first);
                                }
                                break;

                            case '#':
                                // '#' inside a string literal is kept as text; outside one it
                                // starts a line comment.
                                if (!(strLiteral || commented))
                                {
                                    lineComment = true;
                                }
                                if(!(lineComment || commented))
                                { 
                                    strippedLine.Append(first);
                                }
                                break;

                            case '*':
                                if (commented && (second == '/'))
                                {
                                    // Skips the '/' so it is not read again as a separate
                                    // character.
                                    i++;
                                    commented = false;
                                    break;
                                }
                                else
                                {
                                    if (!(commented || lineComment))
                                    {
                                        strippedLine.Append(first);
                                    }
                                }
                                break;

                            case '/':
                                if (!strLiteral && (second == '*') && (!commented) && (!lineComment))
                                {
                                    // find comment start reading all until next one
                                    // if only one line then not done - continue
                                    i++;
                                    commented = true;
                                    break;
                                }
                                else if ((!commented) && (second == '/') && (!strLiteral))
                                {
                                    lineComment = true;
                                    i++;
                                    break;
                                }
                                else
                                {
                                    if (!commented && !lineComment)
                                    {
                                        strippedLine.Append(first);
                                    }
                                }
                                break;

                            case '\\':
                                if (!commented && !lineComment)
                                {
                                    // A backslash escapes the next character only if it is not
                                    // itself escaped. A quote after one backslash leaves the
                                    // literal state unchanged; after two backslashes it toggles
                                    // it.
                                    prevBackSlashNext = !prevBackSlash;
                                    strippedLine.Append(first);
                                }
                                break;
                            
                            default:
                                if (!commented && !lineComment)
                                {
                                    strippedLine.Append(first);
                                }
                                break;
                        }//End of switch
                        prevBackSlash = prevBackSlashNext;
                        i++;
                    }
                }

                // preserve blank lines
                if ((strippedLine.Length == 0) && (line == null))
                {
                    return null;
                }
                else
                {
                    // preserve blank lines
                    return strippedLine.ToString();
                }
            }

 
        }
    }
}
