/*
 * Decides whether a media file may play by evaluating a text rule attached to its base file name
 * against current telemetry values. Evaluate looks the rule up in ITriggers and substitutes
 * telemetry values for their names. It then reduces each comparison to True or False and folds
 * and-pairs before or-pairs, so and binds tighter. The single remaining token is converted to a
 * bool. Every stage rewrites space-separated tokens in a string, and result collects a readable
 * trace of the stages. Files with no rule are activated, and any exception becomes an Exception
 * result carrying its message.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrino.Shared.Player.Trigger
{
    public class RuleEngine : IRuleEngine
    {

        /// <summary>
        /// Comparison tokens recognised by ResolveMathOperators. Tokens must be separated by
        /// spaces, so mood&gt;=4 written without spaces is not recognised.
        /// </summary>
        private readonly HashSet<string> _mathops = new HashSet<string> { ">", "<", ">=","<=", "==", "!=" };
        /// <summary>
        /// These are lower case only. ResolveTelemetry lower-cases the statement before they are
        /// matched, which is why AND or And in a rule work as well.
        /// </summary>
        private readonly HashSet<string> _logicops = new HashSet<string> { LogicAnd, LogicOr };

        private const string LogicAnd = "and";
        private const string LogicOr = "or";

        //Examples
        //"POLLEN == 200 AND Temperature == 25 AND FORECAST == Rain"
        //"Pollen == 200 or Temperature == 25 and Forecast == Rain"
        //"POLLEN == 200 and Temperature == 25 or Forecast == Sun"

        public RuleEngineResult Evaluate(string fileName, ITriggers rules, ITelemetry telemetry, out string result)
        {
            try
            {
              
                if (string.IsNullOrEmpty(fileName))
                {
                    result = "The fileName was Empty or Null, cannot evaluate file.";
                    return RuleEngineResult.FileNameNullOrEmpty;
                }

                //cast off the file path and extension
                fileName = Path.GetFileNameWithoutExtension(fileName);

                if (rules == null)
                {
                    result = "The rules cannot be null";
                    return RuleEngineResult.RulesNull;
                }
                
                var ruleExists = RuleExists(fileName, rules);
                if (!ruleExists)
                {
                    // A file without a rule plays unconditionally, so this path returns Activation
                    // rather than a rejection.
                    result = "The fileName was not found in the rule list, playing file " + fileName;
                    return RuleEngineResult.Activation;
                }

                // A rule exists but there is nothing to compare it with, so the file is held back
                // with TelemetryNull.
                var isValidTelemetry = TelemetryValid(telemetry);
                if (!isValidTelemetry)
                { 
                    result = "The fileName was found in the rule list but the telemetry is invalid, cannot play file " + fileName;
                    return RuleEngineResult.TelemetryNull;
                }
                
              
                var raw = rules.Assets[fileName];
                Console.WriteLine(fileName);
                Console.WriteLine(raw);
                // result builds the trace "(rule) => (rule with values) => (True)" stage by stage.
                result = "("+raw+") => ";
                raw = ResolveTelemetry(raw, telemetry);
                result = result +"(" + raw+") => ";
                Console.WriteLine(raw);

                raw = ResolveMathOperators(raw);
                Console.WriteLine(raw);

                // And is folded before or, giving and the higher precedence: "True or False and
                // False" becomes "True or False", then "True".
                raw = ResolveAndOperator(raw);
                Console.WriteLine(raw);

                raw = ResolveOrOperator(raw);
                Console.WriteLine(raw);

                // With mood 5, "mood >= 4 and mood <= 7" becomes "5 >= 4 and 5 <= 7", then "True
                // and True", then "True". Any other leftover, such as a bare number, makes
                // Convert.ToBoolean throw, and the catch returns Exception.
                var final = Convert.ToBoolean(raw);
                result = result+"("+final.ToString()+")";

                if (final)
                    return RuleEngineResult.Activation;

                return RuleEngineResult.Rejection;
            }
            catch (Exception e)
            {
                result = e.Message;
                return RuleEngineResult.Exception;
            }
        }

        /// <summary>
        /// An empty rule set counts as no rule. Otherwise this is a key lookup on the stripped file
        /// name.
        /// </summary>
        private bool RuleExists(string fileName, ITriggers rules)
        {
            if (rules == null)
            {
                return false;
            }

            if (rules.Assets.Count == 0)
            {
                return false;
            }
    
            if (rules.Assets.ContainsKey(fileName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null telemetry, null data and an empty dictionary are all treated as invalid.
        /// </summary>
        private bool TelemetryValid(ITelemetry telemetry)
        {
            if (telemetry == null)
            {
                return false;
            }

            if (telemetry.Data == null)
            {
                return false;
            }

            if (telemetry.Data.Count == 0)
            {
                return false;
            }

            return true;
        }

        private bool IsNumber(string arg)
        {
            try
            { 
                var d = Convert.ToDouble(arg);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unknown operators yield true. Both operands are doubles, so == is exact numeric
        /// equality: 25 == 25.0 is true.
        /// </summary>
        private bool ResolveNumber(double arg1, double arg2, string op)
        {
            switch (op)
            {
                case ">":
                    return arg1 > arg2;
                case "<":
                    return arg1 < arg2;
                case ">=":
                    return arg1 >= arg2;
                case "<=":
                    return arg1 <= arg2;
                case "==":
                    return arg1 == arg2;
                case "!=":
                    return arg1 != arg2;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Text == is a case-insensitive containment test, not equality: the right operand must
        /// contain the left. With a forecast of Rain, both "rain" and "rainy" on the right match.
        /// Operators other than == and != yield true.
        /// </summary>
        private bool ResolveString(string arg1, string arg2, string op)
        {
            switch (op)
            {
                case "==":
                    return arg2.ToLower().Contains(arg1.ToLower());
                case "!=":
                    return !arg2.ToLower().Contains(arg1.ToLower());
                default:
                    return true;
            }
        }

        /// <summary>
        /// The operator is lower-cased before matching, and an unknown operator yields true.
        /// </summary>
        private bool ResolveLogicOperator(bool arg1, bool arg2, string op)
        {
            switch (op.ToLower())
            {
                case LogicAnd:
                    return arg1 && arg2;
                case LogicOr:
                    return arg1 || arg2;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Rewrites each "a op b" triple into True or False, keeps logic words and drops every
        /// other token. Operands are read at i-1 and i+1, so each comparison needs one token on
        /// each side. "5 &gt;= 4 and 5 &lt;= 7" gives "True and True" with doubled spaces, which
        /// the later Split ignores.
        /// </summary>
        private string ResolveMathOperators(string statement)
        {
            var final = "";
            var tokens = statement.Trim().Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < tokens.Length; i++)
            {
                    var singleToken = tokens[i];
                    if (_mathops.Contains(singleToken))
                    {
                        if (IsNumber(tokens[i + 1]))
                        {
                            final = final +" "+ ResolveNumber(Convert.ToDouble(tokens[i - 1]), Convert.ToDouble(tokens[i + 1]), singleToken)+" ";
                        }
                        else
                        {
                            final = final +" "+ ResolveString(tokens[i - 1], tokens[i + 1], singleToken)+" ";
                        }
                    }

                    if (_logicops.Contains(singleToken))
                    {
                        final = final +" "+singleToken+" ";
                    }
            }

            return final.Trim();
        }

        /// <summary>
        /// Each pass folds only the first and, so the loop repeats until none is left: "True and
        /// False and True" becomes "False and True", then "False".
        /// </summary>
        private string ResolveAndOperator(string statement)
        {
            while (statement.Contains(" and "))
            {
                statement = ResolveLogicOperators(statement, LogicAnd);
            }

            return statement;
        }

        /// <summary>
        /// Runs after all and-pairs are gone and folds or-pairs left to right in the same way.
        /// </summary>
        private string ResolveOrOperator(string statement)
        {
            while (statement.Contains(" or "))
            {
                statement = ResolveLogicOperators(statement, LogicOr);
            }

            return statement;
        }

        /// <summary>
        /// Finds the first token equal to op, replaces it and its two neighbours with the combined
        /// value, and copies the other tokens in order.
        /// </summary>
        private string ResolveLogicOperators(string statement, string op)
        {
            if (!statement.Contains(" " + op + " "))
            {
                return statement;
            }

            var final = "";
            var tokens = statement.Trim().Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < tokens.Length; i++)
            {
                    if (tokens[i] == op)
                    {
                        var replaceMentToken = " "+ResolveLogicOperator(Convert.ToBoolean(tokens[i - 1]), Convert.ToBoolean(tokens[i + 1]), tokens[i]).ToString()+" ";
                        // A lone "x op y" statement needs no rebuilding, so the value is returned
                        // directly.
                        if (tokens.Length==3)
                        {
                            return replaceMentToken.Trim();
                        }
                            
                        for (var t = 0; t < tokens.Length; t++)
                        {
                            if (t == i)
                            {
                                final = final + replaceMentToken + " ";
                                continue;
                            }
                            if (t == (i + 1))
                            {
                                continue;
                            }
                            if (t == (i - 1))
                            {
                                continue;
                            }
                            final = final + tokens[t] + " ";
                        }

                        break;
                    }
            }

            return final.Trim();
        }

        /// <summary>
        /// Replaces every occurrence of each lower-cased telemetry name with its value, including
        /// inside longer words. The whole statement is lower-cased again on each pass, so only the
        /// values inserted on the last pass keep their letter case.
        /// </summary>
        private string ResolveTelemetry(string statement, ITelemetry telemetry)
        {
            foreach (var pair in telemetry.Data)
            {
                 statement = statement.ToLower().Replace(pair.Key.ToLower(), pair.Value);
            }

            return statement;
        }
    }
}
