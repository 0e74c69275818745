namespace Daldemex.WTN.Utility
{
    /// <summary>
    /// Thrown by Log.InitDefaultLog when the default log has already been set.
    /// </summary>
    public class AlreadyInitializedException : System.Exception
    {
        public AlreadyInitializedException()
            : base("The default log is already initialized.")
        {
        }
    }

    /// <summary>
    /// Thrown by Log.Logger when no log4net logger stands behind the log.
    /// </summary>
    public class NotInitializedException : System.Exception
    {
        public NotInitializedException()
            : base("The log is not initialized.")
        {
        }
    }
}
