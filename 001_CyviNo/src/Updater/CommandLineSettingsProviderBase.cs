/*
 * Parses a command line into settings items. Load finds arguments with a regular expression and
 * splits each match into a name and, if present, a quoted value. It then sets the item whose
 * Argument matches the name, ignoring case. A bare name sets a boolean, and a valued name sets a
 * string or an int.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CyviNo.Configuration;
using System.Linq;

namespace CyviNo.Updater
{
    public class CommandLineSettingsProviderBase : ISettingsProvider
    {
        /// <summary>
        /// Default Ctor. 
        /// </summary>
        public CommandLineSettingsProviderBase()
        {
            // The delimiter is inserted into the regular expression without escaping, so it is
            // read as pattern text.
            Delimiter = "-";
        }

        public string CommandLine
        {
            get;
            set;
        }

        public void Load(IConfigurationResource collection)
        {
            ParseCommandLine(collection, CommandLine);
        }

        public void Save(IConfigurationResource collection)
        {
            // Saving is not supported for command-line settings and always throws.
            throw new NotSupportedException("Saving command line settings is not supported.");
        }

        public string Delimiter { get; set; }

        private void ParseCommandLine(IConfigurationResource argcollection, string commandLineArgs)
        {
            string cmdLn = commandLineArgs;
            string arg = Delimiter;
            // Two alternatives: the delimiter, an alphanumeric name, whitespace and a value quoted
            // with ' or " that contains neither quote character; or the delimiter and a bare name.
            // An unquoted value does not match the first alternative, so "-size 5" yields only the
            // flag "-size".
            string expr = @"(" + arg + "[0-9a-zA-Z]+\\s+(['\"]{1}[^'\"]*['\"]{1}))|(" + arg + "[0-9a-zA-Z]+)";
            var matchValue = new Regex(expr, RegexOptions.IgnoreCase | RegexOptions.Compiled);


            foreach (Match item in matchValue.Matches(cmdLn))
            {
                // Splits on the first space only, so a quoted value that contains spaces stays
                // whole. For example, -importpackage "C:\My Media" gives the name and "\"C:\My
                // Media\"".
                string[] arg_val = item.Value.Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                switch (arg_val.Length)
                {
                    case 1:
                        // Strips the delimiter and lowercases the name to match the lowercased
                        // Argument comparison.
                        SetPropertyFromArgs(argcollection, arg_val[0].Substring(Delimiter.Length).ToLower());
                        break;
                    case 2:
                        string val = arg_val[1];
                        // Drops the first and last characters, which the regular expression
                        // guarantees are quote characters.
                        if (val.StartsWith("\"") || val.StartsWith("'")) val = val.Substring(1, val.Length - 2);
                        SetPropertyFromArgs(argcollection, arg_val[0].Substring(Delimiter.Length).ToLower(), val);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a bare flag: it sets the matching item to true, or to false when the name
        /// carries the false-bool prefix.
        /// </summary>
        private void SetPropertyFromArgs(IConfigurationResource collection, string arg)
        {
            bool enabled = true;
            string argument = arg;
            string prefixx = "";

            // remove the X that prefixes all the no-local constants
            if (arg.StartsWith("x"))
            {
                prefixx = "x";
                argument = argument.Substring("x".Length);
            }

            // Tested after the x prefix is removed, so the false prefix is seen after it too.
            if (argument.StartsWith(SettingsItemBool.DELIMITER_FALSEBOOL))
            {
                enabled = false;
                argument = argument.Substring(SettingsItemBool.DELIMITER_FALSEBOOL.Length);
            }
            // Restores the "x" so that a name like "x" + false prefix + "name" looks up the item
            // "xname" and sets it false.
            argument = prefixx + argument;
            var setupObject = collection.Values
                .Where(o => o.Argument.ToLower() == argument)
                .FirstOrDefault();

            // Names that match no item are skipped silently.
            if (setupObject != null)
                setupObject.Value = enabled;
        }

        private void SetPropertyFromArgs(IConfigurationResource collection, string arg, string value)
        {

            // The value is assigned as a string unless the item is exactly SettingsItemInt. In
            // that case int.Parse throws FormatException on non-numeric text.
            var setupObject = collection.Values
                .Where(o => o.Argument.ToLower() == arg)
                .FirstOrDefault();

            if (setupObject != null)
            {
                var objType = setupObject.GetType();
                if (objType == typeof(SettingsItemInt))
                {
                    (setupObject as SettingsItemInt).Value = int.Parse(value);
                }
                else
                {
                    setupObject.Value = value;
                }
            }
        }


    }
}
