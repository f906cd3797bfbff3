namespace BeldeVia
{
    /// <summary>
    /// Base of the exceptions the library throws.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A call that does not fit the current state, or options that exclude each other.
    /// </summary>
    public class LogicException : Exception
    {
        public LogicException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An argument, option or value that is not valid.
    /// </summary>
    public class InvalidArgumentException : Exception
    {
        public InvalidArgumentException(string message) : base(message)
        {
        }
    }
}
