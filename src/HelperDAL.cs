/*
 * Static helpers for building SQL text and ordering dependencies. The GROUPING case builders put a
 * type-matched placeholder value in place of the NULLs that ROLLUP or CUBE subtotal rows produce,
 * and UseQuotes agrees with which placeholders are quoted. Dfs and DfsVisit share each Node's
 * visited flag, so all flags must be false before a fresh run; finished nodes are pushed onto the
 * front of depList, giving reverse postorder.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    public static class HelperDAL
    {
        // This regexp searches for a metric surrounded by <m> and </m>
        public const string RegExpValidator_ComputedMeasure = @"<m>[0-9]+</m>";

        // This regexp searches for a business paramter surrounded by <bp> and </bp>
        public const string RegExpValidator_ComputedBusinessParameter = @"<bp>[0-9]+</bp>";

        // This regexp searches for a static value result <svr> and </svr>
        public const string RegExpValidator_ComputedSVR = @"<svr>[0-9]+</svr>";

        public enum SqlDataType
        {
            None = 0,
            Int = 1,
            Decimal = 2,
            Text = 3,
            Date = 4,
            Time = 5,
            Attribute = 6,
            SQLDateTime = 7
        }
        
        public const string ScopeIdentitySql = "SELECT CAST(scope_identity() AS INT)";

        /// <summary>
        /// Returns suffix whenever input is anything but the empty string, so null input also gets
        /// the suffix; SuffixComma("") gives "" and SuffixComma("a") gives ",".
        /// </summary>
        public static string SuffixString(string input, string suffix)
        {
            return input != "" ? suffix : "";
        }

        public static string SuffixComma(string input)
        {
            return SuffixString(input, ",");
        }
        /// <summary>
        /// used in buildcube and dimmanager. dimmanager doesn't use quotes but this is to make it backwards compatible
        /// </summary>
        public static string CaseGrouping(string colName, bool useQuotes)
        {
            string aggValue = AggregateValue(useQuotes);
            // For colName "Region" and quotes on, this yields "case when Grouping(Region) = 1 then
            // 'zzzAggregate' else Region end".
            return string.Format("case when Grouping({0}) = 1 then {1} else {0} end", colName, aggValue);
        }

        public static string CaseGrouping(string colName, SqlDataType sqlDataType)
        {
            string aggValue = AggregateValue(sqlDataType);
            return string.Format("case when Grouping({0}) = 1 then {1} else {0} end", colName, aggValue);
        }

        public static string AggregateValue(bool useQuotes)
        {
            string value    = "";
            string strValue = "'zzzAggregate'";
            string intValue = "9999999";

            if (!useQuotes)
            {
                value = intValue;
            }
            else
            {
                value = strValue;
            }
            return value;
        }

        public static string AggregateValue(SqlDataType sqlDataType)
        {
            string value = "";

            // None, Attribute and SQLDateTime match no case and return "", which would leave an
            // empty THEN branch in CaseGrouping.
            switch(sqlDataType)
            {
                case SqlDataType.Int:
                    value = "9999999";
                    break;
                case SqlDataType.Decimal:
                    value = "9999999";
                    break;
                case SqlDataType.Date:
                    value = "'12/31/2100'";
                    break;
                case SqlDataType.Text:
                case SqlDataType.Time:
                    value = "'zzzAggregate'";
                    break;
            }
            return value;
        }

        public static bool UseQuotes(SqlDataType sqlDataType)
        {
            bool useQuotes = false;

            // These are exactly the types whose AggregateValue placeholder is a quoted literal.
            if ((sqlDataType == SqlDataType.Text) || 
                (sqlDataType == SqlDataType.Time) ||
                (sqlDataType == SqlDataType.Date))
            {
                useQuotes = true;
            }
            return useQuotes;
        }

        public static string RightOf(string original, string findString)
        {
            int pos = original.IndexOf(findString);

            // The second test returns the original when the match sits at the very end, so
            // RightOf("dbo.T", ".") gives "T" but RightOf("abc.", ".") gives "abc."; no match also
            // returns the original.
            if (pos >= 0 && pos + findString.Length < original.Length)
            {
                return original.Substring(pos + findString.Length);
            }

            return original;
        }

        public class Node
        {
            public string val;
            public int start;
            public int end;
            /// <summary>
            /// Never initialised here, so it must be assigned before DfsVisit reaches the node.
            /// </summary>
            public List<Node> neighbors;
            public bool visited = false;

            public Node(string val)
            {
                this.val = val;
            }
        }

        /// <summary>
        /// Starting from every unvisited node covers disconnected parts of the graph.
        /// </summary>
        public static void Dfs(List<Node> nodes, LinkedList<Node> depList)
        {
            foreach (Node n in nodes)
            {
                if (!n.visited)
                {
                    DfsVisit(n, depList);
                }
            }
        }

        public static void DfsVisit(Node u, LinkedList<Node> depList)
        {
            u.start = getUnixTimeStamp();
            u.visited = true;

            foreach (Node v in u.neighbors)
            {
                // The visited check stops recursion on cycles, but a cycle leaves the result with
                // no valid dependency order.
                if (!v.visited)
                {
                    DfsVisit(v, depList);
                }
            }

            u.end = getUnixTimeStamp();
            // Adding at the front after all neighbours finish puts each node before everything it
            // reaches.
            depList.AddFirst(u);
        }

        public static int getUnixTimeStamp()
        {
            // Seconds since 1970-01-01 truncated to int, so start and end often share a value
            // within a fast traversal.
            return (int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
        }
    } // class
}
