using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BeldeVia.Common.CommandLine
{
    /// <summary>
    /// A command line option: its name, its help text and whether it was given.
    /// </summary>
    public abstract class Option
    {
        protected Option(string name, string description)
        {
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Name on the command line, without the leading "--"; null for a value derived from other options.
        /// </summary>
        public string Name { get; }

        public string Description { get; }

        /// <summary>
        /// True when the option is a switch that takes no value of its own.
        /// </summary>
        public abstract bool IsFlag { get; }

        /// <summary>
        /// True once the command line gave the option.
        /// </summary>
        public bool IsSet { get; private set; }

        /// <summary>
        /// Sets the value from its text; null for a switch given without a value.
        /// </summary>
        internal void Parse(string text)
        {
            try
            {
                ParseValue(text);
            }
            catch (System.Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                throw new InvalidArgumentException($"Invalid value '{text}' for option --{Name}.");
            }
            IsSet = true;
        }

        protected abstract void ParseValue(string text);
    }

    /// <summary>
    /// An option holding a value of type T: a switch for bool, a comma separated list for
    /// IEnumerable&lt;string&gt;, a name for an enum, else a number or a text.
    /// </summary>
    public class Option<T> : Option
    {
        public Option(string name, string description, T value = default(T)) : base(name, description)
        {
            Value = value;
        }

        public T Value { get; set; }

        public override bool IsFlag => typeof(T) == typeof(bool) || typeof(T) == typeof(bool?);

        protected override void ParseValue(string text)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object value;
            if (IsFlag && text == null)
            {
                value = true;
            }
            else if (type == typeof(IEnumerable<string>))
            {
                value = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
            }
            else if (type.IsEnum)
            {
                if (!text.All(char.IsLetter))
                {
                    throw new FormatException();
                }
                value = Enum.Parse(type, text, true);
            }
            else
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            Value = (T)value;
        }
    }
}
