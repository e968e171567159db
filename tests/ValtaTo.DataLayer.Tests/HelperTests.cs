/*
 * Checks HelperDAL's SQL string builders, its Dfs ordering and ReverseLineReader entirely in
 * memory. Having no collection attribute, these tests need no database or fixture.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using Xunit;

namespace ValtaTo.DataLayer.Tests
{
    public class HelperTests
    {
        [Fact]
        public void SqlBuildingHelpersBuildGroupingSql()
        {
            // Passing true uses the 'zzzAggregate' text as the Grouping fallback, while
            // SqlDataType.Date uses the date literal instead.
            Assert.Equal("case when Grouping(t.Name) = 1 then 'zzzAggregate' else t.Name end", HelperDAL.CaseGrouping("t.Name", true));
            Assert.Equal("case when Grouping(t.Day) = 1 then '12/31/2100' else t.Day end", HelperDAL.CaseGrouping("t.Day", HelperDAL.SqlDataType.Date));
            Assert.Equal("9999999", HelperDAL.AggregateValue(false));
            // An empty input gets no comma; any other input yields just ",", not the input plus a
            // comma.
            Assert.Equal("", HelperDAL.SuffixComma(""));
            Assert.Equal(",", HelperDAL.SuffixComma("a"));
            // Splits at the first separator only, so "a.b.c" keeps "b.c", and a leading separator
            // leaves the whole rest.
            Assert.Equal("b.c", HelperDAL.RightOf("a.b.c", "."));
            Assert.Equal("abc", HelperDAL.RightOf(".abc", "."));
        }

        [Fact]
        public void DfsOrdersNodesAfterTheirDependencies()
        {
            var a = new HelperDAL.Node("a");
            var b = new HelperDAL.Node("b");
            var c = new HelperDAL.Node("c");
            a.neighbors = new List<HelperDAL.Node> { b };
            b.neighbors = new List<HelperDAL.Node> { c };
            c.neighbors = new List<HelperDAL.Node>();
            var order = new LinkedList<HelperDAL.Node>();

            // The start list is given as c, a, b so the expected a, b, c cannot come from input
            // order; each node must end up ahead of every node in its neighbors list.
            HelperDAL.Dfs(new List<HelperDAL.Node> { c, a, b }, order);

            Assert.Equal(new[] { "a", "b", "c" }, order.Select(n => n.val));
        }

        [Fact]
        public void ReverseLineReaderYieldsLinesFromTheEnd()
        {
            string path = Path.GetTempFileName();
            // Mixes \r\n and \n endings, an empty line and multi-byte UTF-8 characters.
            string text = "first\r\nsécond ünïcode\n\nthird";
            // Writing without a byte-order mark keeps extra bytes out of the first line.
            File.WriteAllText(path, text, new UTF8Encoding(false));
            try
            {
                // A 4-byte buffer is smaller than most lines and splits multi-byte characters
                // across reads.
                using (var reader = new ReverseLineReader(path, bufferSize: 4))
                {
                    // The empty line between the second and third lines is expected to be skipped.
                    Assert.Equal(new[] { "third", "sécond ünïcode", "first" }, reader.ToList());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
