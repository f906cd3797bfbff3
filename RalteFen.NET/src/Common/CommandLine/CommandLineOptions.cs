using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BeldeVia.Common.CommandLine
{
    /// <summary>
    /// Base of a program's options: each public property of type Option is one option.
    /// </summary>
    public abstract class CommandLineOptions
    {
        /// <summary>
        /// Names of options that cannot be given together.
        /// </summary>
        protected virtual IEnumerable<string[]> ExclusiveOptions => Enumerable.Empty<string[]>();

        /// <summary>
        /// The options in the order they are declared.
        /// </summary>
        public IEnumerable<Option> Options => GetType().GetProperties()
            .Where(p => typeof(Option).IsAssignableFrom(p.PropertyType))
            .Select(p => (Option)p.GetValue(this));

        /// <summary>
        /// Usage and every option with its description.
        /// </summary>
        public string HelpText
        {
            get
            {
                var text = new StringBuilder("Options:\n");
                foreach (var option in Options.Where(o => o.Name != null))
                {
                    var usage = "--" + option.Name + (option.IsFlag ? "" : "=<value>");
                    text.AppendFormat("  {0,-40} {1}\n", usage, option.Description);
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Called once the command line is read: sets derived values, then throws
        /// <see cref="LogicException"/> when options that exclude each other were given.
        /// </summary>
        internal protected virtual void Parsed()
        {
            foreach (var names in ExclusiveOptions)
            {
                if (names.Count(name => Options.Single(o => o.Name == name).IsSet) > 1)
                {
                    throw new LogicException("The options --" + string.Join(" and --", names) + " exclude each other.");
                }
            }
        }
    }
}
