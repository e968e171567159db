using System.Collections.Generic;
using System;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;

namespace ValtaTo.DataTransferObjects
{
    // This class evaluates the dbo scalar functions (eg. dbo.GetDateTime()) found in sql filters
    public class SQLScalarToCSharpProcessor : BaseDAL
    {
        /// <summary>
        /// Checks whether any dbo.function is present in the filter. Evaluates them and gets there values and incorporates it into the filter passed.
        /// Note: It Supports only parameterless scalar functions 
        /// </summary>
        public static string GetProcessedFilter(string filter)
        {
            try
            {
                // Maps each placeholder key such as "result_0" to the dbo call text it replaced;
                // keys follow counter order from 0.
                var scalareFunctionDic = new Dictionary<string, string>();
                var ProcessedFunctionDic = new Dictionary<string, string>();
                int counter = 0;
                // The loop always runs once, so a filter with no "dbo." passes through unchanged.
                // Each pass removes one call; any rejected call ends the loop and leaves the
                // remaining calls as written.
                do
                {
                    //dbo. always precedes a function name
                    int indexOfDbo = filter.IndexOf("dbo.");
                    if (indexOfDbo > -1)
                    {
                        //from dbo. get the position of "(" and then go backwards to find the complete function name
                        int indexParanthesis = filter.IndexOf('(', indexOfDbo);
                        //get substring consisting of "balanced paranthesis" excluding conditions phrases e.g dbo.GetDateTime(DateTime.now).DayOfWeek == 0(is not required for us)
                        string funcStr = GetBalancedString(indexOfDbo, indexParanthesis, filter);
                        // Only a bare parameterless call is taken out; text mentioning "aliasname"
                        // or "val", calls with arguments, or an unbalanced tail stop the whole
                        // loop.
                        if (!string.IsNullOrEmpty(funcStr) && (!funcStr.ToLower().Contains("aliasname")
                            && !funcStr.ToLower().Contains("val")) && IsParameterlessFunctionCall(funcStr))
                        {
                            string stringBeforeIndexOfDbo = filter.Substring(0, indexOfDbo);
                            string partialFilter = filter.Substring(indexOfDbo + funcStr.Length);
                            //replace the balanced paranthesis string with a key e.g "result_0"
                            string functionKey = "result_" + counter;
                            // Spaces are put around the key so it stays a separate token, e.g. "x
                            // > dbo.fnGetDateTime()" becomes "x >  result_0 ".
                            filter = string.Format("{0} {1} {2}", stringBeforeIndexOfDbo, functionKey, partialFilter);
                            scalareFunctionDic.Add(functionKey, funcStr);
                            counter++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                while (filter.Contains("dbo."));
                if (scalareFunctionDic.Count > 0)
                {
                    // All collected calls are run in one SELECT, so a single failed call empties
                    // the whole result set and every key is then left in the filter.
                    ProcessedFunctionDic = EvaluateScalarFunctions(scalareFunctionDic);
                    //replace processed function values back into the filter
                    foreach (var item in ProcessedFunctionDic)
                    {
                        // Empty values are skipped so a key is never replaced by nothing; the key
                        // text then stays in the filter.
                        if (filter.Contains(item.Key) && !string.IsNullOrEmpty(item.Value))
                        {
                            filter = filter.Replace(item.Key, item.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the filter is returned as it stood at that moment, possibly
                // still holding "result_n" keys.
                TracerHelper.Error("Exception in SQLScalarToCSharpProcessor.GetProcessedFilter for Filter: " + filter + " Exception: " + ex?.ToString(),
                    "Platform", "GetProcessedFilter");
            }
            return filter;
        }
        /// <summary>
        /// Checks that the text is a single parameterless dbo function call, e.g. dbo.fnGetDateTime()
        /// </summary>
        private static bool IsParameterlessFunctionCall(string funcStr)
        {
            return Regex.IsMatch(funcStr, @"^dbo\.[A-Za-z_][A-Za-z0-9_]*\s*\(\s*\)$");
        }
        private static Dictionary<string, string> EvaluateScalarFunctions(Dictionary<string, string> callsByKey)
        {
            Dictionary<string, string> processedFunction = new Dictionary<string, string>();
            try
            {
                string selectQuery = "select ";
                List<string> functionList = new List<string>();
                foreach (var item in callsByKey)
                {
                    // Each call is aliased by its key, e.g. "select dbo.fnGetDateTime() as
                    // result_0;".
                    functionList.Add(item.Value + " as " + item.Key);
                }
                selectQuery = selectQuery + string.Join(",", functionList) + ";";
                DataSet ds = BaseDAL.Query(selectQuery);
                // Columns are read back by rebuilding "result_" + index, which relies on the keys
                // running from 0 with no gaps.
                for (int keyIndex = 0; keyIndex < callsByKey.Count; keyIndex++)
                {
                    string FuncKey = "result_" + keyIndex;
                    // The runtime type of the column value decides the quoting; for a NULL result
                    // this is DBNull, which falls into the default case.
                    Type InitialDataType = ds.Tables[0].Rows[0][FuncKey].GetType();
                    string result = Helper.GetDataSetFieldValue(ds, FuncKey);
                    //convert dates/strings back to format mentioned in out DAL Query
                    if (CheckDataType(InitialDataType.FullName, ref result))
                        result = "'" + result + "'";
                    processedFunction[FuncKey] = Helper.ConvertToString(result);
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Error("Exception in SQLScalarToCSharpProcessor.EvaluateScalarFunctions: " + ex?.ToString(), "Platform", "EvaluateScalarFunctions");
            }
            return processedFunction;
        }
        /// <summary>
        /// Convert only datetime datatype back to sql convention
        /// </summary>
        /// <returns> whether additional quotation required acc to SQL</returns>
        private static bool CheckDataType(string type, ref string result)
        {
            bool isStringQuotationReq = false;
            switch (type)
            {
                // Integers are put back unquoted; every other type, including decimal and bool, is
                // quoted as a string.
                case "System.Int32":
                case "System.Int64":
                    break;
                case "System.DateTime":
                    // DateTime values are written back with milliseconds in an ISO-like form, e.g.
                    // 2024-01-05 13:04:09.120, and quoted, so SQL Server reads them as a date
                    // literal.
                    result = Convert.ToDateTime(result).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    isStringQuotationReq = true;
                    break;
                default:
                    isStringQuotationReq = true;
                    break;
            }
            return isStringQuotationReq;
        }
        public static string GetBalancedString(int index, int indexParanthesis, string filter)
        {
            // Starts from "dbo.name(" and adds one character at a time until the brackets balance,
            // so the result ends at the matching ")".
            string result = filter.Substring(index, indexParanthesis - index + 1);
            StringBuilder sbInput = new StringBuilder(result);
            for (int i = indexParanthesis + 1; i < filter.Length; i++)
            {
                sbInput.Append(filter[i]);
                if (IsBalanceParenthesis(sbInput.ToString()))
                {
                    return sbInput.ToString();
                }
            }
            // An empty string means no balancing point was found before the end of the filter.
            return string.Empty;
        }
        /// <summary>
        /// Check whether the string has a balanced parenthesis
        /// </summary>
        private static bool IsBalanceParenthesis(string input)
        {
            Stack<char> bracketsStack = new Stack<char>();
            //Go over every bracket from our collection. If one of the brackets is the closed version of the other, they will cancel out etc.
            foreach (char bracket in input)
            {
                switch (bracket)
                {
                    case (')'):
                        // A closing bracket with nothing open, or with a different kind open,
                        // fails straight away.
                        if (bracketsStack.Count == 0 || bracketsStack.Pop() != '(') return false;
                        break;
                    case (']'):
                        if (bracketsStack.Count == 0 || bracketsStack.Pop() != '[') return false;
                        break;
                    case ('}'):
                        if (bracketsStack.Count == 0 || bracketsStack.Pop() != '{') return false;
                        break;
                    case ('('):
                    case ('['):
                    case ('{'):
                        bracketsStack.Push(bracket);
                        break;
                    default:
                        break;
                }
            }
            // The text is balanced only when every opened bracket has been closed.
            if (bracketsStack.Count == 0) return true; else return false;
        }
        public static List<string> functionNames = new List<string> { "dbo.fnGetDateTime", "dbo.fnDateTimeRange_StartEnd", "dbo.fnConvertDuration", "dbo.fnDateTimeGetBoundary_Forward", "dbo.fnDateTimeGetBoundary_Back", "Convert" };
    }
}
