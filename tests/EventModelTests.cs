/*
 * Tests the event model and its text form. An EventParser built from EventTypes turns event text
 * into an Event whose fields come back as typed .NET values, and SetField re-renders Event.Text.
 * Malformed text, unknown fields, wrong value types and bad back-references raise
 * ParserRuntimeException. Each test builds its own types and parser. The only shared state is the
 * static Inner type, which AllKinds also nests as a field so that a nested event is parsed through
 * its outer one.
 */
using System.Collections;
using System.Collections.Generic;
using Almevex.Event;
using Almevex.Event.Parser;
using Xunit;

namespace AlmevexTests
{
    public class EventModelTests
    {
        /// <summary>
        /// One integer field x. It is the nested event of AllKinds and the type the refusal theory
        /// parses against, so text with another name, another field count or a non-integer is
        /// refused.
        /// </summary>
        private static readonly EventType Inner = new EventType("com.test.Inner", new Field("x", FieldTypes.Integer));

        /// <summary>
        /// One field of each kind the parser is checked on, in the same order as the values in the
        /// test text. The optional opt is written [7] and the empty optional none is written [].
        /// </summary>
        private static EventType AllKinds()
        {
            return new EventType("com.test.All",
                new Field("i", FieldTypes.Integer), new Field("f", FieldTypes.Float), new Field("d", FieldTypes.Decimal),
                new Field("b", FieldTypes.Boolean), new Field("s", FieldTypes.String), new Field("l", FieldTypes.Location),
                new Field("seq", FieldTypes.Sequence(FieldTypes.Integer)),
                new Field("dict", FieldTypes.Dictionary(FieldTypes.String, FieldTypes.Float)),
                new Field("opt", FieldTypes.Optional(FieldTypes.Integer)), new Field("none", FieldTypes.Optional(FieldTypes.String)),
                new Field("a", new AnyFieldType()), new Field("ctx", FieldTypes.Context), new Field("ch", FieldTypes.Channel),
                new Field("e", Inner));
        }

        [Fact]
        public void ParsesEveryKindOfFieldAndWritesTheEventBack()
        {
            EventParser parser = new EventParser(AllKinds());
            // After C# unescaping, the string field holds backslash-escaped quotes and \n. A
            // location is four numbers in parentheses, a sequence uses brackets, a dictionary
            // braces, an optional a one- or zero-element list, and any names its type before its
            // value.
            string text = "com.test.All(42,1.5,2.25,true,\"say \\\"hi\\\"\\n\",(1,2,3.5,4),[1,2,3],{\"k\":1.5},[7],[],"
                + "any(integer,5),context(1,\"main\",false),com.almevex.Channel(\"c\"),com.test.Inner(3))";

            Event e = parser.Parse(text);

            // Integers come back boxed as long and floats as double, so the expected values are
            // written 42L and 1.5. A decimal comes wrapped and is read through Value.
            Assert.Equal(42L, e.GetField("i"));
            Assert.Equal(1.5, e.GetField("f"));
            Assert.Equal(2.25m, ((DecimalFieldValue)e.GetField("d")).Value);
            Assert.Equal(true, e.GetField("b"));
            Assert.Equal("say \"hi\"\n", e.GetField("s"));
            Assert.Equal(new LocationType(1, 2, 3.5, 4), e.GetField("l"));
            Assert.Equal(new List<long> { 1, 2, 3 }, (IList<long>)e.GetField("seq"));
            Assert.Equal(1.5, ((IDictionary<string, double>)e.GetField("dict"))["k"]);
            Assert.Equal(7L, e.GetField("opt"));
            // The typed GetField overload is used for the empty optional, which yields null.
            Assert.Null(e.GetField<string>("none", FieldTypes.Optional(FieldTypes.String)));
            Assert.Equal(5L, ((AnyFieldValue)e.GetField("a")).Value);
            Assert.Equal(3L, ((Event)e.GetField("e")).GetField("x"));
            // Text must reproduce the input character for character, so any change in how numbers
            // or strings are written breaks this round trip.
            Assert.Equal(text, e.Text);
        }

        [Fact]
        public void SetFieldChangesTheText()
        {
            EventType type = new EventType("Tick", new Field("sym", FieldTypes.String), new Field("prices", new SequenceFieldType(FieldTypes.Float)));
            Event e = new Event(type);
            e.SetField("sym", "A,B");
            // An ArrayList of doubles is accepted for a float sequence. 2.0 is written as 2, as
            // the expected text shows, and parsing that text gives back an equal list.
            e.SetField("prices", new ArrayList { 1.5, 2.0 });

            Assert.Equal("Tick(\"A,B\",[1.5,2])", e.Text);
            Assert.Equal(new ArrayList { 1.5, 2.0 }, new EventParser(type).Parse(e.Text).GetField("prices"));
        }

        /// <summary>
        /// Refused in turn: two fields for a one-field type, no fields, a string for an integer, no
        /// parentheses, and a name other than com.test.Inner.
        /// </summary>
        [Theory]
        [InlineData("com.test.Inner(1,2)")]
        [InlineData("com.test.Inner()")]
        [InlineData("com.test.Inner(\"x\")")]
        [InlineData("com.test.Inner 1")]
        [InlineData("Unknown(1)")]
        public void MalformedEventsAndWrongFieldCountsAreRefused(string text)
        {
            Assert.Throws<ParserRuntimeException>(() => new EventParser(Inner).Parse(text));
        }

        [Fact]
        public void ABackReferenceNamesAValueAlreadyRead()
        {
            EventType type = new EventType("Pair", new Field("a", new AnyFieldType()), new Field("b", new AnyFieldType()));
            EventParser parser = new EventParser(type);
            // The sequence type must be registered for any(sequence<integer>,…) to resolve its
            // type name.
            parser.RegisterType(FieldTypes.Sequence(FieldTypes.Integer));

            // @1 resolves to the [1,2] list read earlier in the same text, so both any fields hold
            // the very same object. The second text, starting with @5, is refused.
            Event e = parser.Parse("Pair(any(sequence<integer>,[1,2]),any(sequence<integer>,@1))");

            Assert.Same(((AnyFieldValue)e.GetField("a")).Value, ((AnyFieldValue)e.GetField("b")).Value);
            Assert.Throws<ParserRuntimeException>(() => parser.Parse("Pair(any(sequence<integer>,@5),any())"));
        }

        [Fact]
        public void ValuesAtTheEdgesOfTheirTypesAreReadOrRefused()
        {
            Assert.Equal(1e30, new DecimalFieldValue("1e30d").FloatValue); // beyond a decimal, with a type suffix
            Assert.Equal(1e-50, new DecimalFieldValue(1e-50).FloatValue); // below a decimal's precision
            // A channel written without its parenthesised name is refused.
            Assert.Throws<ParserRuntimeException>(() => ChannelFieldType.Type.Parse("com.almevex.Channel"));
        }

        [Fact]
        public void AValueOfTheWrongTypeIsRefused()
        {
            Event e = new Event(Inner);
            // A string for an integer field, and a field name the type lacks, both throw at
            // SetField itself.
            Assert.Throws<ParserRuntimeException>(() => e.SetField("x", "not a number"));
            Assert.Throws<ParserRuntimeException>(() => e.SetField("y", 1L));
        }
    }
}
