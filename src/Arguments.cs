using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public sealed class Arguments
    {
        /// <summary>
        /// Holds the arguments processed
        /// </summary>
        private StringDictionary Parameters;

        /// <summary>
        ///     Splits arguments into a collection of strings
        /// </summary>
        /// <param name="Args">The arguments being passed</param>
        public Arguments( string Args )
        {
            // Each match is either a quoted run or a whitespace-free token, and the trailing
            // whitespace is trimmed off afterwards.
            Regex Spliter = new Regex(@"(['""][^""]+['""])\s*|([^\s]+)\s*", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            MatchCollection MC = Spliter.Matches( Args );
            // Math.Max keeps the length at zero when nothing matched, so an empty string gives an
            // empty array.
            string[] Arry = new string[Math.Max(MC.Count-1, 0)];

            // Starts at 1, so the first token is dropped: "app.exe -a 1" yields ["-a", "1"].
            for ( int i = 1; i < MC.Count; i++ )
                Arry[i-1] = MC[i].Value.Trim();

            Extract(Arry);
        }

        /// <summary>
        ///     Extracts the arguments from the passed in array
        /// </summary>
        /// <param name="Args">The string[] containing the arguments</param>
        public Arguments( string[] Args )
        {
            Extract(Args);
        }
        private void Extract( string[] Args )
        {
            Parameters = new StringDictionary();
            // Accepts '/', '-' or "--" before a word name, then an optional ':' or '=' and a
            // value. For example, "-out:a.txt" gives name "out" and value "a.txt", while "-v"
            // gives value "".
            Regex Spliter = new Regex(@"^([/-]|--){1}(?<name>\w+)([:=])?(?<value>.+)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase );

            char[] quotes = new char[]{'\"', '\''};
            string Name = null;

            foreach ( string carg in Args )
            {
                Match m = Spliter.Match(carg);
                if ( !m.Success )
                {
                    // A non-switch token becomes the value of the most recent switch and replaces
                    // any earlier value. So "-in a b" leaves in = "b", and tokens before the first
                    // switch are ignored.
                    if (Name != null)
                        Parameters[Name] = carg.Trim(quotes);
                }
                else
                {
                    // A repeated switch overwrites the earlier entry. StringDictionary keys are
                    // case-insensitive, so "-A" and "-a" share one entry.
                    Name = m.Groups["name"].Value;
                    Parameters[Name] = m.Groups["value"].Value.Trim(quotes);
                }
            }
        }

        /// <summary>
        ///     Gets the value of a given parameter
        /// </summary>
        /// <param name="Param">The desired parameter name</param>
        /// <returns>Passed in parameter's value</returns>
        public string this [ string Param ]
        {
            get
            {
                // StringDictionary returns null for a name that was never given.
                return Parameters[Param];
            }
        }

        /// <summary>
        ///     Determines whether a given parameter has a non-empty value.
        /// </summary>
        /// <param name="param">The desired parameter name</param>
        /// <returns>true if the parameter's value is not empty, otherwise false.</returns>
        public bool HasValue( string param )
        {
            // A switch given without a value is present but stored as "", so it counts as having
            // no value.
            return !string.IsNullOrEmpty(this[param]);
        }

        /// <summary>
        /// Determines if a range of parameters set values
        /// </summary>
        /// <param name="all">true = All must have a value, false = at least one having a value</param>
        /// <param name="paramList">A collection of parameters</param>
        /// <returns></returns>
        public bool HasValue(bool all, params string[] paramList)
        {
            bool resultAll = true;
            bool resultOne = false;
            foreach (string param in paramList)
            {
                if (this.HasValue(param))
                {
                    resultOne = true;
                }
                else
                {
                    resultAll = false;
                }
            }

            // With an empty list, all=true returns true and all=false returns false.
            if (all && resultAll)
                return true;
            else if (all)
                return false;

            if (resultOne)
                return true;

            return false;
        }

        /// <summary>
        ///     Determines whether a given parameter is present.
        /// </summary>
        /// <param name="param">The desired parameter name</param>
        /// <returns>true if the parameter is present, otherwise false.</returns>
        public bool Exists( string param )
        {
            return Parameters.ContainsKey(param);
        }

        /// <summary>
        /// Returns if a range of parameters exist.
        /// </summary>
        /// <param name="all">true = All must have a value, false = at least one having a value</param>
        /// <param name="paramList">A collection of parameters</param>
        /// <returns></returns>
        public bool Exists(bool all, params string[] paramList)
        {
            bool resultAll = true;
            bool resultOne = false;

            foreach (string param in paramList)
            {
                if (this.Exists(param))
                {
                    resultOne = true;
                }
                else
                {
                    resultAll = false;
                }
            }

            // With an empty list, all=true returns true and all=false returns false.
            if (all && resultAll)
                return true;
            else if (all)
                return false;

            if (resultOne)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the first value found in a given set of parameters
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public string First(params string[] paramList)
        {
            // Returns the first parameter, in list order, whose value is non-empty.
            // Present-but-empty parameters are skipped.
            foreach (string param in paramList)
            {
                if (this.Exists(param) && this.HasValue(param))
                {
                    return this.Parameters[param];
                }
            }
            return null;
        }
    }
}
