using System.Linq;

namespace BeldeVia.Common.CommandLine
{
    /// <summary>
    /// Reads "--name", "--name=value" and "--name value" arguments into a <see cref="CommandLineOptions"/>.
    /// </summary>
    public static class CommandLineParser
    {
        /// <summary>
        /// Sets the given options from the arguments and returns them.
        /// </summary>
        /// <param name="rejectUnknown">true: an argument that is no option throws; false: it is left for
        /// the program (a file to open, for example).</param>
        /// <exception cref="InvalidArgumentException">An unknown option, a missing or a bad value.</exception>
        /// <exception cref="LogicException">Options that exclude each other.</exception>
        public static T Parse<T>(string[] args, T options, bool rejectUnknown) where T : CommandLineOptions
        {
            for (int i = 0; i < args.Length; i++)
            {
                var argument = args[i];
                var separator = argument.IndexOf('=');
                var name = separator < 0 ? argument : argument.Substring(0, separator);
                var option = name.StartsWith("--") ? options.Options.FirstOrDefault(o => o.Name != null && "--" + o.Name == name) : null;
                if (option == null)
                {
                    if (rejectUnknown)
                    {
                        throw new InvalidArgumentException($"Unknown option '{argument}'.");
                    }
                    continue;
                }
                string value = separator < 0 ? null : argument.Substring(separator + 1);
                if (value == null && !option.IsFlag)
                {
                    if (i + 1 == args.Length)
                    {
                        throw new InvalidArgumentException($"Option {name} needs a value.");
                    }
                    value = args[++i];
                }
                option.Parse(value);
            }
            options.Parsed();
            return options;
        }
    }
}
