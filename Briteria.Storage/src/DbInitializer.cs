/*
 * Provides a static Seed step taking an open SQLite connection; its body runs no statements.
 */
using Briteria.Storage.Entities;
using SQLite;

namespace Briteria.Storage
{
    internal class DbInitializer
    {
        public static void Seed(SQLiteConnection db) {
        }
    }
}
