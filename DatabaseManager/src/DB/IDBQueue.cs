/*
 * Holds one queued command object together with its type name and a timestamp.
 */
using System;

namespace DatabaseManager.DB
{
    public class CommandDBObject
    {
        public object Command { get; set; }
        public string CommandType { get; set; }
        public DateTime Time { get; set; }

        public CommandDBObject()
        {
        }
    }
}
