/*
 * Represents one player command and its arguments as a loose list of objects. One constructor
 * copies an argument array, and the other splits a comma-separated string. The typed GetParameter
 * overloads read arguments by position and fall back to the caller's default whenever the list is
 * missing or the position is out of range. Complete clears the command and drops the list, after
 * which every read returns its fallback.
 */
using System.Collections.Generic;
using Torrino.Shared.Player;

namespace Torrino.Shared.Player
{
    public class ChannelCommand
    {
        /// <summary>
        /// A null array leaves Params empty. Each element is stored as given, without conversion.
        /// </summary>
        public ChannelCommand(PlayerCommands command, params object[] value)
        {
            CommandLock = new object();
            Params = new List<object>();
            if (value != null)
            {
                foreach (object o in value)
                {
                    Params.Add(o);
                }
            }
            Command = command;
        }

        /// <summary>
        /// A single string argument binds to this overload rather than the params one, so it is
        /// split on commas. Pieces are kept verbatim and not trimmed, so "a, b" gives "a" and " b".
        /// A string with no comma becomes one parameter.
        /// </summary>
        public ChannelCommand(PlayerCommands command, string value)
        {
            CommandLock = new object();
            Params = new List<object>();
            if (value.IndexOf(",", System.StringComparison.Ordinal) != -1)
            {
                string[] args = value.Split(",".ToCharArray());
                foreach (string s in args)
                {
                    Params.Add(s);
                }
            }
            else
            {
                Params.Add(value);
            }
            Command = command;
        }

        public object CommandLock { get; set; }

        public PlayerCommands Command { get; set; }

        public List<object> Params { get; private set; }

        /// <summary>
        /// Setting Params to null, not clearing it, is what makes the GetParameter calls below
        /// return their fallbacks afterwards.
        /// </summary>
        public void Complete()
        {
            Command = PlayerCommands.None;
            Params = null;
        }

        public string PrintParameters()
        {
            if (Params == null) return "[]";
            if (Params.Count == 1) return "[]";
            var Result = "[";
            foreach (var Param in Params) Result = Result + Param.ToString() + ", ";
            return Result + "]";
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "false" from the string constructor but throws
        /// FormatException for text such as "1".
        /// </summary>
        public bool GetParameter(int position, bool value)
        {
            if (Params == null) return value;
            if (position < 0) return value;
            if (position > Params.Count - 1) return value;
            return System.Convert.ToBoolean(Params[position]);
        }

        public string GetParameter(int position, string value)
        {
            if (Params == null) return value;
            if (position < 0) return value;
            if (position > Params.Count - 1) return value;
            return System.Convert.ToString(Params[position]);
        }

        public object GetParameter(int position, object value)
        {
            if (Params == null) return value;
            if (position < 0) return value;
            if (position > Params.Count - 1) return value;
            return Params[position];
        }
    }
}
