/*
 * Exercises the expression handlers that run on field values. With fills an ExprHandlers binder
 * with named values, and Invoke parses a call such as Md5Handler("|",Vendor,Sku), finds the
 * handler regardless of case, resolves its arguments against the bound values and returns the
 * result. The tests cover hashing, value conversion, checks that pass a value through, return null
 * or throw, and date parsing from the value bound with an _ORI suffix. They also cover state kept
 * per expression and malformed expressions that must be refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using torsatra.Common.DTO;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class ExpressionTests
    {
        /// <summary>
        /// Arguments alternate name then value, so an odd count would index past the end. Values
        /// stay typed objects, which lets a field list be bound as well as text.
        /// </summary>
        static ExprHandlers With(params object[] nameValues)
        {
            var handlers = new ExprHandlers();
            for (int i = 0; i < nameValues.Length; i += 2) handlers.Binder.SetParamValue((string)nameValues[i], nameValues[i + 1]);
            return handlers;
        }

        static string Hex(HashAlgorithm algorithm, string text)
        {
            // Produces upper-case hex digests, the format the handlers are expected to return.
            return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void HashesTheNamedValuesOfARow()
        {
            // Values are trimmed and upper-cased before hashing, and an empty value hashes as the
            // word NULL, so " acme " and "" become ACME|NULL.
            var handlers = With("Vendor", " acme ", "Sku", "");
            Assert.Equal(Hex(MD5.Create(), "ACME|NULL"), handlers.Binder.Invoke<string>("Md5Handler(\"|\",Vendor,Sku)"));
            // Argument names match bound names regardless of case.
            Assert.Equal(Hex(SHA1.Create(), "ACME|NULL"), handlers.Binder.Invoke<string>("SHA1Handler(\"|\",vendor,SKU)"));
        }

        [Fact]
        public void HashOfAllSourceFieldsSkipsIdAndUnmappedFields()
        {
            // Each entry is Name:FileColumnName. ID maps to ${ID}, and B maps to nothing.
            var fields = new BindingList<TaskLoaderConfigTableField>();
            foreach (var column in new[] { "A:A", "ID:${ID}", "B:", "C:C", "D:D" })
            {
                fields.Add(new TaskLoaderConfigTableField { Name = column.Split(':')[0], FileColumnName = column.Split(':')[1] });
            }
            var handlers = With("_ALL_FIELDS", fields, "A", "x", "ID", "7", "B", "b", "D", "y");
            // _src.* expands to the mapped source fields. ID is skipped, B has no file column, and
            // C is mapped but has no bound value, so only A and D remain, giving X|Y.
            Assert.Equal(Hex(MD5.Create(), "X|Y"), handlers.Binder.Invoke<string>("Md5Handler(\"|\",_src.*)"));
            int expected = 0;
            // The expected HashCodeHandler result is a rolling hash, h = h*33 + c with 32-bit
            // wraparound, over the same joined text. After the first character X (88), h is 88.
            foreach (char c in "X|Y") expected = unchecked((expected << 5) + (expected + c));
            // The _SRC.* prefix written in upper case is matched as well.
            Assert.Equal(expected.ToString(), handlers.Binder.Invoke<string>("HashCodeHandler(\"|\",_SRC.*)"));
        }

        [Fact]
        public void Md5UpdateKeepsAnExistingValueElseHashesTheRest()
        {
            // Md5Update hashes the remaining arguments only while Key is unbound. Once Key has a
            // value, that value is returned unchanged.
            Assert.Equal(Hex(MD5.Create(), "ACME"), With("Vendor", "acme").Binder.Invoke<string>("Md5Update(Key,\"|\",Vendor)"));
            Assert.Equal("old", With("Vendor", "acme", "Key", "old").Binder.Invoke<string>("Md5Update(Key,\"|\",Vendor)"));
        }

        /// <summary>
        /// AsNumber drops grouping commas and gives empty text for 12a. CastMoneyToNumber strips
        /// currency marks and, with a digit count of 2, truncates -1234.5678 to -1234.56, while
        /// CastMoneyToRoundNumber rounds through a format string. NVLStr replaces empty text.
        /// SubUTF8ByteString counts UTF-8 bytes, so a 2-byte cut keeps only a rather than half of
        /// the two-byte é. Unparseable dates format as empty text.
        /// </summary>
        [Theory]
        [InlineData("AsNumber(v)", "1,234.50", "1234.50")]
        [InlineData("AsNumber(v)", "12a", "")]
        [InlineData("CastMoneyToNumber(v,\"2\")", "$-1,234.5678", "-1234.56")]
        [InlineData("CastMoneyToNumber(v)", "1.5 USD", "1.5")]
        [InlineData("CastMoneyToRoundNumber(v,\"{0:0.0}\")", "$1,234.56", "1234.6")]
        [InlineData("SubString(v,1,3)", "abcdef", "bcd")]
        [InlineData("SubString(v,1,3)", "abcd", "bcd")]
        [InlineData("NVLStr(v,n/a)", "", "n/a")]
        [InlineData("SubUTF8ByteString(v,0,2)", "a\u00e9b", "a")]
        [InlineData("FormatDate(v,\"yyyyMMdd\")", "2020-03-04", "20200304")]
        [InlineData("FormatDate(v,\"yyyyMMdd\")", "no date", "")]
        [InlineData("EmptyHandler(v)", "x", null)]
        public void ConvertsAValue(string expression, string value, string expected)
        {
            // Invoke<object> lets a handler return null, as EmptyHandler does, without a failing
            // cast.
            Assert.Equal(expected, With("v", value).Binder.Invoke<object>(expression));
        }

        /// <summary>
        /// A passing check returns the value and a failing one returns null. The fourth argument
        /// makes the bound inclusive: 5 passes the above-5 check only when it is true. 3000000000
        /// overflows int but fits long, the first flag lets the text NULL through, ChkStrLtLen cuts
        /// abcdef to abc, and a date far in the past is refused.
        /// </summary>
        [Theory]
        [InlineData("ChkGtNumber(v,false,false,true,5,m)", "5", "5")]
        [InlineData("ChkGtNumber(v,false,false,false,5,m)", "5", null)]
        [InlineData("ChkLtNumber(v,false,false,false,5,m)", "4.5", "4.5")]
        [InlineData("ChkLtNumber(v,false,false,false,5,m)", "5", null)]
        [InlineData("ChkBetweenNumber(v,false,false,true,1,10,m)", "10", "10")]
        [InlineData("ChkBetweenNumber(v,false,false,false,1,10,m)", "10", null)]
        [InlineData("ChkIsInt(v,false,false,m)", "3000000000", null)]
        [InlineData("ChkIsLong(v,false,false,m)", "3000000000", "3000000000")]
        [InlineData("ChkIsNumber(v,true,false,m)", "NULL", "NULL")]
        [InlineData("ChkIsNumber(v,false,false,m)", "x1", null)]
        [InlineData("ChkStrLtLen(v,false,false,true,3,m)", "abcdef", "abc")]
        [InlineData("ChkIsDate(v,false,false,m,\"dd.MM.yyyy\")", "31.12.2020", "31.12.2020")]
        [InlineData("ChkIsDate(v,false,false,m)", "1700-01-01", null)]
        public void ChecksAValue(string expression, string value, string expected)
        {
            Assert.Equal(expected, With("v", value).Binder.Invoke<object>(expression));
        }

        [Fact]
        public void ACheckThatRaisesThrowsItsFormattedMessage()
        {
            // The second flag turns a failed check into an exception whose message fills {0} with
            // the value and {1} with the bound, here 3 and 5.
            var handlers = With("v", "3");
            var error = Assert.Throws<Exception>(() => handlers.Binder.Invoke<object>("ChkGtNumber(v,false,true,false,5,\"{0} is not above {1}\")"));
            Assert.Equal("3 is not above 5", error.Message);
        }

        /// <summary>
        /// ParseDate reads the value bound under the name plus _ORI. The default format is
        /// yyyyMMdd, and a second argument overrides it. Empty text and dates outside the database
        /// range give null.
        /// </summary>
        [Theory]
        [InlineData("ParseDate(d)", "20200304", "2020-03-04")]
        [InlineData("ParseDate(d,dd.MM.yyyy)", "31.12.2020", "2020-12-31")]
        [InlineData("ParseDate(d)", "17000101", null)]
        [InlineData("ParseDate(d)", "", null)]
        public void ParsesTheOriginalDateWithinTheDatabaseRange(string expression, string original, string expected)
        {
            object date = With("d_ORI", original).Binder.Invoke<object>(expression);
            Assert.Equal(expected, date == null ? null : ((DateTime)date).ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void AHandlerKeepsItsContextPerExpression()
        {
            // The handler gets a getter and setter for state kept per expression. Repeating
            // count(a) reaches 2, while COUNT(a,b), with other arguments, starts again at 1.
            var handlers = new ExprHandlers();
            handlers.SetHandler("Count", (get, set, args) => { int n = (int)(get() ?? 0) + 1; set(n); return n + ":" + string.Join("+", args); });
            Assert.Equal("1:a", handlers.Binder.Invoke<string>("count(a)"));
            Assert.Equal("2:a", handlers.Binder.Invoke<string>("count(a)"));
            Assert.Equal("1:a+b", handlers.Binder.Invoke<string>("COUNT(a,b)"));
            // A bare ExprFactor already knows SampleHandler, which joins its two arguments.
            Assert.Equal("abcd", new ExprFactor().Invoke<string>("SampleHandler(ab,cd)"));
        }

        /// <summary>
        /// An unknown handler, a name without parentheses, and a call with too few arguments must
        /// all throw.
        /// </summary>
        [Theory]
        [InlineData("NoSuchHandler(a)")]
        [InlineData("AsNumber")]
        [InlineData("SampleHandler(ab)")]
        public void RefusesABadExpression(string expression)
        {
            Assert.ThrowsAny<Exception>(() => new ExprFactor().Invoke<string>(expression));
        }
    }
}
