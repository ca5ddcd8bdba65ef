/*
 * Manages tickets created on the device and their upload bookkeeping in SQLite. A new ticket gets
 * a timestamp-based id, used as both TicketId and LocalTicketId, plus one initial step, and is
 * flagged ToUpload. After a commit, the flag is cleared, and client ids are replaced by server ids
 * for the ticket, its attachments and its steps. Each of these writes runs inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briteria.Logger;
using Briteria.Storage.Entities;
using Briteria.Storage.VirtualEntities;
using Briteria.UIEntities.Entities;
using Briteria.UIEntities.Enums;
using rides.protocol;
using rides.protocol.Commands;
using rides.protocol.Entities;
using SQLite;

namespace Briteria.Storage.Repositories
{
    public partial class ActivityDbRepoAsync
    {
        /// <summary>
        /// Returns every ticket flagged ToUpload; the query does not filter on userId.
        /// </summary>
        public Task<List<DB_Ticket>> GetTicketToBeCommitted(Int32 userId)
        {
            String commandText =
                @" SELECT Ticket.*
                   FROM Ticket
                   WHERE ToUpload = 1 ";

            return _db.QueryAsync<DB_Ticket>(commandText);
        }

        /// <summary>
        /// When a local id is given, steps are matched on LocalTicketId instead of TicketId. This
        /// still finds them after TicketId has been replaced by a server id.
        /// </summary>
        public Task<List<DB_TicketStep>> GetTicketSteps(Int32 ticketId, Int32? localTicketId)
        {
            String sql = "SELECT * FROM TicketStep ";
            String where = "WHERE TicketId = ? ";
            int ticketIdOrLocalTicketId = ticketId;

            if (localTicketId != null)
            {
                where = "WHERE LocalTicketId IS NOT NULL AND LocalTicketId = ? ";
                ticketIdOrLocalTicketId = localTicketId.Value;
            }

            return _db.QueryAsync<DB_TicketStep>(sql + where, ticketIdOrLocalTicketId);
        }

        /// <summary>
        /// Inserts the ticket and its first step in one transaction, copying the description into
        /// both the short and long texts. Exceptions are logged inside the lambda. newLocalId is
        /// set only after both inserts succeed, so the method returns null when either insert
        /// throws.
        /// </summary>
        public async Task<TicketEx> InsertTicketFromApp(CreateNewActivityParameter cp)
        {
            Int32? newLocalId = null;
            Int32? newId = null;

            await _db.RunInTransactionAsync(c =>
           {
               try
               {
                   DB_Ticket ticket = new DB_Ticket();
                   // One id fills both TicketId and LocalTicketId. TicketId can later be
                   // overwritten with the server id by UpdateTicketIdMapping, while LocalTicketId
                   // keeps the client value.
                   var localId = LocalEntityHelper.GetNewTimeStampId();

                   ticket.TicketId = localId;
                   ticket.LocalTicketId = localId;
                   ticket.ShortDescr = cp.Description;
                   ticket.LongDescr = cp.Description;
                   ticket.ActivityCreatorUserId = cp.UserId;
                   ticket.RideId = cp.CategoryRide.RideId;
                   ticket.CategoryId = cp.CategoryRide.CategoryId;
                   ticket.UrgencyCodeId = cp.PriorityId;
                   ticket.ActivityTypeId = cp.TypeId;
                   ticket.Notes = cp.Notes;
                   ticket.CreationUtcDate = DateTime.UtcNow;
                   ticket.LocalToken = Guid.NewGuid();
                   ticket.ToUpload = true;

                   c.Insert(ticket);

                   DB_TicketStep step = new DB_TicketStep();
                   var stepLocalId = LocalEntityHelper.GetNewTimeStampId();

                   step.TicketStepId = stepLocalId;
                   step.LocalTicketStepId = stepLocalId;
                   step.TicketId = ticket.TicketId;
                   step.LocalTicketId = ticket.LocalTicketId;
                   step.ShortDescr = cp.Description;
                   step.LongDescr = cp.Description;
                   step.Index = 0;
                   step.PictureRequired = false;
                   // The step shares the ticket's LocalToken and its initial ids.
                   step.LocalToken = ticket.LocalToken;

                   c.Insert(step);

                   newLocalId = ticket.LocalTicketId;
                   newId = ticket.TicketId;
               }
               catch (Exception ex)
               {
                   Briteria.Logger.Logger.Default.Log(ex);
               }
           });

            if (newLocalId == null)
                return null;

            TicketEx ticketEx = new TicketEx();
            ticketEx.TicketId = newId;
            ticketEx.LocalTicketId = newLocalId;

            return ticketEx;
        }

        /// <summary>
        /// Clears the upload flag and applies the id mapping in the same transaction, so they are
        /// committed or rolled back together.
        /// </summary>
        public Task MarkTicketCommittedAndUpdateMapping(CmdCommitTicket sentTicket, ActivityIdMap idMap, Int32 userId)
        {
            return _db.RunInTransactionAsync(c =>
            {
                MarkTicketCommitted(sentTicket, userId, c);

                UpdateTicketIdMapping(idMap, userId, c);
            });
        }

        public Task MarkTicketToBeCommitted(Int32 ticketId)
        {
            return _db.RunInTransactionAsync(c =>
            {
                String commandText =
                @"UPDATE
                    Ticket
                  SET
                    ToUpload = 1
                  WHERE
                    TicketId = ? ";

                c.Execute(commandText,
                    ticketId);
            });
        }

        /// <summary>
        /// SqlParamBuilder builds the TicketId condition, and its NotNullParams are passed as the
        /// arguments for that condition.
        /// </summary>
        private void MarkTicketCommitted(CmdCommitTicket sentTicket, int userId, SQLite.SQLiteConnection c)
        {
            SqlParamBuilder sqlParamBuilder = new SqlParamBuilder();

            String ticketCommandText =
                @"UPDATE
                    Ticket
                  SET
                    ToUpload = 0
                  WHERE "
                   + sqlParamBuilder.SqlQueryEqualField(sentTicket.Ticket.TicketId, "TicketId")
                   + @" ;
                   ";

            c.Execute(ticketCommandText, sqlParamBuilder.NotNullParams);
        }

        public Task UpdateTicketIdMapping(ActivityIdMap idMap, Int32 userId)
        {
            return _db.RunInTransactionAsync(c =>
            {
                UpdateTicketIdMapping(idMap, userId, c);
            });
        }

        /// <summary>
        /// The Ticket row is renamed only when the client and server ids differ. Step rows are
        /// matched on their old step id and old ticket id together.
        /// </summary>
        private void UpdateTicketIdMapping(ActivityIdMap idMap, int userId, SQLite.SQLiteConnection c)
        {
            if (idMap.TicketIds.ClientId != idMap.TicketIds.ServerId)
            {
                c.Execute(
                   @"  UPDATE Ticket
                       SET TicketId = ? 
                       WHERE TicketId = ?; ",
                    idMap.TicketIds.ServerId,
                    idMap.TicketIds.ClientId
                );

            }

            //codice per gli attachment
            UpdateAttachmentForeignKeys(idMap, c);

            // Codice per le steps
            if (idMap.TicketStepIds != null)
            {
                // Only steps whose ids changed are rewritten, and each gets both its server step
                // id and the ticket's server id.
                var ticketStepsToUpdate = idMap.TicketStepIds.Where(s => s.ClientId != s.ServerId).ToList();
                foreach (var stepItem in ticketStepsToUpdate)
                {
                    c.Execute(
                        @"  UPDATE TicketStep
                            SET TicketStepId = ?, TicketId = ?
                            WHERE TicketStepId = ? AND TicketId = ?; ",
                        stepItem.ServerId,
                        idMap.TicketIds.ServerId,
                        stepItem.ClientId,
                        idMap.TicketIds.ClientId
                    );
                }
            }
        }
    }
}
