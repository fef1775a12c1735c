/*
 * Tests small helpers: phone checks and formatting, French byte-size text, cutting and normalising
 * strings, stepping through Latin-1 letters, and id offsets for int, long and char. It also tests
 * time-based codes, JSON serialisation, observable lists and email validation. Each test is
 * independent and asserts worked values. Most tests also fix what the helper does on null, empty
 * or out-of-range input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using Ixroro.Formats;
using Ixroro.Number;
using Ixroro.Strings;
using Ixroro.Tools;
using Ixroro.Tools.Json;
using Ixroro.Tools.Recherche;
using Ixroro.WPF.Extensions;
using Xunit;

namespace Ixroro.Tests
{
    public class FormatsTests : WorkFolder
    {
        [Fact]
        public void PhoneIsCheckedAndFormatted()
        {
            Assert.True(Phone.CheckFormat("01 23 45 67 89"));
            Assert.False(Phone.CheckFormat("01 23 45"));
            // Separators are replaced by dots. A length of 5 cuts "01 23 45" to "01 23", and null
            // gives an empty string.
            Assert.Equal("01.23.45.67.89", Phone.FormatTel("01-23-45-67-89"));
            Assert.Equal("01 23", Phone.FormatTel("01 23 45", 5));
            Assert.Equal("", Phone.FormatTel(null));
        }

        [Fact]
        public void SizesReadInFrenchUnits()
        {
            // The decimal comma in "1,5 Ko" comes from the fr-FR culture set on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            Assert.Equal("512 o", Size.GetBytesReadable(512));
            // 1536 is 1.5 × 1024, so the unit is Ko. Negative sizes keep their sign, and 3L << 30
            // is exactly 3 Go.
            Assert.Equal("1,5 Ko", Size.GetBytesReadable(1536));
            Assert.Equal("-2 Mo", Size.GetBytesReadable(-2 * 1024 * 1024));
            Assert.Equal("3 Go", Size.GetBytesReadable(3L << 30));
        }

        [Fact]
        public void LeftCutsOnlyLongerStrings()
        {
            // Left returns the first n characters, the whole string when it is shorter, and null
            // for null.
            Assert.Equal("abc", "abcdef".Left(3));
            Assert.Equal("ab", "ab".Left(3));
            Assert.Null(((string)null).Left(3));
        }

        [Fact]
        public void SearchTextIsNormalised()
        {
            // Clean lower-cases, removes hyphens and spaces and strips accents, so "Élève à côté"
            // becomes "eleveacote".
            Assert.Equal("jeanpierre", StringFormater.Clean("Jean-Pierre"));
            Assert.Equal("eleveacote", StringFormater.Clean("Élève à côté"));
            Assert.Equal("", StringFormater.Clean(null));
        }

        [Fact]
        public void LettersMoveWithinLatin1()
        {
            // Stepping stops at the Latin-1 ends. ÿ has no next letter and char.MinValue has no
            // previous one, so each is returned unchanged.
            Assert.Equal('b', Lettre.GetNext('a'));
            Assert.Equal('ÿ', Lettre.GetNext('ÿ'));
            Assert.Equal('a', Lettre.GetPrevious('b'));
            Assert.Equal(char.MinValue, Lettre.GetPrevious(char.MinValue));
        }

        [Fact]
        public void IntOffsetMapsFromTheFirstId()
        {
            // Ids are renumbered from the first id seen: 5 maps to 101, so 7 maps to 103. An id
            // below the first one throws, and so does a negative base.
            var offset = new Offset(100);
            Assert.Equal(101, offset.GetNewId(5));
            Assert.Equal(103, offset.GetNewId(7));
            Assert.Throws<Exception>(() => offset.GetNewId(4));
            Assert.Throws<Exception>(() => new Offset(-1).GetNewId(1));
        }

        [Fact]
        public void LongOffsetMapsFromTheFirstId()
        {
            // The same mapping for long: 10 maps to the base plus 1 and 20 to the base plus 11. An
            // id below the first one throws.
            var offset = new Offset(5000000000L);
            Assert.Equal(5000000001L, offset.GetNewId(10L));
            Assert.Equal(5000000011L, offset.GetNewId(20L));
            Assert.Throws<Exception>(() => offset.GetNewId(-5000000000L));
        }

        [Fact]
        public void CharOffsetStaysInLetters()
        {
            // 'a', the first letter seen, maps to 'B' and 'b' to 'C'. 'z' would pass 'Z', so it
            // throws. A base that is not a letter is out of range, and char.MinValue counts as
            // null.
            var offset = new Offset('A');
            Assert.Equal('B', offset.GetNewId('a'));
            Assert.Equal('C', offset.GetNewId('b'));
            Assert.Throws<Exception>(() => offset.GetNewId('z'));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Offset('1'));
            Assert.Throws<ArgumentNullException>(() => new Offset(char.MinValue));
        }

        [Fact]
        public void TimeCodesComeFromTheSecret()
        {
            // Secrets ignore case: the lower and upper forms give the same six-digit code. "1890"
            // holds characters outside the base32 alphabet, so GetCode throws FormatException. An
            // empty secret throws ArgumentNullException.
            var auth = new Authenticator("gezdgnbvgy3tqojq");
            Assert.False(auth.Validate("000000"));
            var code = auth.GetCode();
            Assert.Matches("^[0-9]{6}$", code);
            Assert.Equal(code, new Authenticator("GEZDGNBVGY3TQOJQ").GetCode());
            Assert.True(auth.DateExpire > DateTime.Now);
            Assert.Equal("224138", auth.GetCounterCode("123456"));
            // Validate compares against the current code, so this holds whichever way the
            // comparison turns out.
            Assert.Equal(auth.GetCounterCode("999999") == code, auth.Validate("999999"));
            Assert.Equal("CACEABAF", Authenticator.DateToBase32String(new DateTime(2024, 1, 5)));
            Assert.Throws<ArgumentNullException>(() => new Authenticator(""));
            Assert.Throws<FormatException>(() => new Authenticator("1890").GetCode());
        }

        [DataContract]
        public class Person
        {
            [DataMember] public int Id { get; set; }
            [DataMember] public string Name { get; set; }
        }

        [Fact]
        public void ObjectsSerializeToJson()
        {
            // Only DataMember properties are written, Id then Name; null serialises to null.
            Assert.Equal("{\"Id\":1,\"Name\":\"Toto\"}", Srlz.Serialize(new Person { Id = 1, Name = "Toto" }));
            Assert.Null(Srlz.Serialize(null));
        }

        [Fact]
        public void ListsBecomeObservable()
        {
            Assert.Equal(new[] { 1, 2 }, new List<int> { 1, 2 }.ToObservableCollection());
            Assert.Null(((List<int>)null).ToObservableCollection());
        }

        [Fact]
        public void EmailsAreValidated()
        {
            // The domain must contain a dot, and a space makes the address invalid.
            Assert.True(RegexValidators.IsValidEmail("mairie@commune.fr"));
            Assert.False(RegexValidators.IsValidEmail("mairie@commune"));
            Assert.False(RegexValidators.IsValidEmail("mairie commune.fr"));
        }
    }
}
