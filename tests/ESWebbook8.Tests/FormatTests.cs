/*
 * Tests cell text formatting: custom format strings through CellCustomStyle.TransForm, number
 * formats through Number.numberFormat, and A1 address parsing in VBFuncs. Custom also checks that
 * formatting reports no message. The assembly attribute turns off parallel runs for every test
 * class in the assembly.
 */
using System.Collections;
using GarsaLio;
using GarsaLio.Utility.GarsaLioCore;
using Xunit;

// The project keeps state in statics (such as WebContentHelper's accessor), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ESWebbook8.Tests
{
    public class FormatTests
    {
        static string Custom(string value, string format)
        {
            Hashtable style = null;
            string msg = "";
            string text = new CellCustomStyle().TransForm(value, format, ref style, ref msg);
            Assert.Equal("", msg);
            return text;
        }

        [Fact]
        public void CustomFormatPicksTheSectionByCondition()
        {
            // A conditional section applies when its test holds: 12.5 meets [>0] and gets "0.00",
            // while -3 meets [<0] and shows through "-0.0" as -3.0.
            Assert.Equal("12.50", Custom("12.5", "[>0]0.00;[<0]-0.0"));
            Assert.Equal("-3.0", Custom("-3", "[>0]0.00;[<0]-0.0"));
        }

        [Fact]
        public void CustomFormatOfDateAndText()
        {
            Assert.Equal("2024年3月5日", Custom("2024/3/5", "yyyy年M月d日"));
            // Text takes the fourth section, "@". With only three sections, text gives "".
            Assert.Equal("abc", Custom("abc", "0;-0;0;@"));
            Assert.Equal("", Custom("abc", "0;-0;0"));
        }

        /// <summary>
        /// Colour tags don't change the text. In rows whose only digit place is 0, the [DBnum1] and
        /// [DBnum2] tags give numerals in one of two character sets. With two sections, 0 takes the
        /// first one.
        /// </summary>
        [Theory]
        [InlineData("5", "[颜色10]0.00", "5.00")]
        [InlineData("5", "[green]0.00", "5.00")]
        [InlineData("100000", "[DBnum1]0", "一十万")]
        [InlineData("100000", "[DBnum2]0", "壹拾万")]
        [InlineData("12.35", "[DBnum1]0.00", "一十二.三五")]
        [InlineData("12.35", "[DBnum2]0.00", "壹拾贰.叁伍")]
        [InlineData("0.5", "[DBnum2]0.0", "零.伍")]
        [InlineData("5", "0;[DBnum1]0", "5")]
        [InlineData("0", "0.00;(0.00)", "0.00")]
        [InlineData("150", "[>=100]0.00", "150.00")]
        [InlineData("2024/3/5 15:04", "h:mm a/p", "3:04 P")]
        [InlineData("-5", "0.00", "-5.00")]
        [InlineData("-5", "[DBnum1]0", "负五")]
        public void CustomFormatRows(string value, string format, string expected)
        {
            Assert.Equal(expected, Custom(value, format));
        }

        [Fact]
        public void NumberFormat()
        {
            Assert.Equal("1,234,567.89", Number.numberFormat("1234567.891", "#,##0.00"));
            Assert.Equal("12.5%", Number.numberFormat("0.125", "0.0%"));
            // A negative value takes the second section, which is written without a minus sign.
            Assert.Equal("(5.00)", Number.numberFormat("-5", "0.00;(0.00)"));
            // A non-number passes through unchanged.
            Assert.Equal("abc", Number.numberFormat("abc", "0.00"));
            Assert.Equal("0.00E+00", Number.numberFormat("0", "0.00E+00"));
            Assert.Equal("1.00E-05", Number.numberFormat("0.00001", "0.00E+00"));
            Assert.Equal("1.00E+00", Number.numberFormat("1", "0.00E+00"));
            Assert.Equal("5.00E-01", Number.numberFormat("0.5", "0.00E+00"));
            // Zero takes the third section, which is empty here, so the text is empty.
            Assert.Equal("", Number.numberFormat("0", "0;-0;"));
        }

        [Fact]
        public void CellAddresses()
        {
            int r = 0, c = 0;
            // The $ signs are ignored, and both parts count from 1: row 12, and AB = 26 + 2 = 28.
            Assert.True(VBFuncs.CellInterpreter("$AB$12", ref r, ref c));
            Assert.Equal(12, r);
            Assert.Equal(28, c);
            Assert.Equal(28, VBFuncs.ColInterpreter("AB"));
            // A row before the letters is rejected, and the method returns false.
            Assert.False(VBFuncs.CellInterpreter("12A", ref r, ref c));
        }
    }
}
