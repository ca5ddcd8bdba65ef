/*
 * Declares operations to store type-tagged commands, list them, delete one, and mark one failed
 * with a message.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DatabaseManager.DB
{
    public interface IDBWritingCommand : IDBGenerics
    {
        void InsertWritingCommand(string CommandType, byte[] Command);
        /// <summary>
        /// Same name as the byte overload, but asynchronous with a Boolean result.
        /// </summary>
        Task<Boolean> InsertWritingCommand(string CommandType, Object Command);
        Task<List<CommandDBObject>> GetCommandFIFO();
        Task DeleteCommand(CommandDBObject cmd);
        void SetCommandToErrorStatus(CommandDBObject cmd, string message);
    }
}
