using DatabaseManager.DB;

namespace Briteria.RepoDBManager
{
    /// <summary>Registry of the 001 database classes.</summary>
    public static class RepoDBManager
    {
        /// <summary>
        /// Static initializers build one instance of each for the process, and all callers share
        /// it.
        /// </summary>
        public static IDBActivity DBActivity { get; } = new DBActivity();

        public static IDBCategory DBCategory { get; } = new DBCategory();

        public static IDBAttachment DBAttachment { get; } = new DBAttachment();

        public static DBUser DBUser { get; } = new DBUser();
    }
}
