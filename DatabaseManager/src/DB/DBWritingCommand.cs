/*
 * Keeps a queue of commands as BinaryFormatter payloads in the DB_WritingComand table and applies
 * activity edits straight to the local DB_ScheduledActivity, DB_ActivityPartecipation and
 * DB_ActivityStepState rows through the shared Briteria.DBManager.Database.Database.DB connection.
 * The byte[] overload of InsertWritingCommand fills the queue, GetCommandFIFO reads it oldest
 * first and deserializes each payload, and DeleteCommand and SetCommandToErrorStatus rebuild a row
 * by reserializing CommandDBObject.Command. The object overload of InsertWritingCommand branches
 * on the CommandType string, casts Command to the matching protocol type and marks each row it
 * touches Dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Briteria.Storage.Entities;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using rides.protocol;
using Briteria.Common;
using System.Threading.Tasks;


namespace DatabaseManager.DB
{
    public class DBWritingCommand : IDBWritingCommand, IDBGenerics
    {

        /// <summary>
        /// Stores bytes that are already serialized, stamped with local time and ErrorReturned
        /// false. GetCommandFIFO reads them back with BinaryFormatter, so Command must be a
        /// BinaryFormatter payload before it can be taken off the queue.
        /// </summary>
        public void InsertWritingCommand(string CommandType, byte[] Command)
        {
            DB_WritingComand oDBWritingComand = new DB_WritingComand();
            oDBWritingComand.CommandType = CommandType;
            oDBWritingComand.Command = Command;
            oDBWritingComand.TimeStamp = DateTime.Now;
            oDBWritingComand.ErrorReturned = false;
            Briteria.DBManager.Database.Database.DB.Insert(oDBWritingComand, true);
        }


        /// <summary>
        /// This overload writes no DB_WritingComand row and edits local tables in place instead. It
        /// always returns true. A CommandType that has no case, and "CmdCreateActivity", change
        /// nothing. Each case casts Command to the type named by CommandType, so a mismatched pair
        /// throws InvalidCastException.
        /// </summary>
        public async Task<bool> InsertWritingCommand(string CommandType, object Command)
        {
            switch (CommandType)
            {
                case "CmdSetSchedActState":
                    {
                        await checkUserParticipation(((CmdSetSchedActState)Command).ScheduledActivityId,
                            AppSettings.CurrentUser.UserId, CommandType, ((CmdSetSchedActState)Command).Token);
                        var oActs = await Briteria.DBManager.Database.Database.DB.TableAsync<DB_ScheduledActivity>();
                        // The activity is found by ScheduledActivityId alone. StateLastModify
                        // takes the local clock rather than a time carried by the command.
                        DB_ScheduledActivity act = oActs.Where(s => s.ScheduledActivityId == ((CmdSetSchedActState)Command).ScheduledActivityId).FirstOrDefault();
                        act.State = ((CmdSetSchedActState)Command).NewActivityState;
                        act.StateLastModify = DateTime.Now;
                        // Every case that writes a row sets Dirty on it, whether the write is an
                        // insert or an update.
                        act.Dirty = true;
                        await Briteria.DBManager.Database.Database.DB.UpdateAsync(act);
                    }
                    break;
                // A participation row is created at most once per activity for the current user,
                // and an existing row is left untouched.
                case "CmdSetSchedActPartecipation":
                    var oPart = await Briteria.DBManager.Database.Database.DB.TableAsync<DB_ActivityPartecipation>();
                    if (oPart.Where((s) => s.ScheduledActivityId ==
                            ((CmdSetSchedActPartecipation)Command).ScheduledActivityId && s.UserId == AppSettings.CurrentUser.UserId
                            ).Any())
                    {

                    }
                    else
                    {
                        // The same timestamp-based id goes into both ActivityPartecipationId and
                        // LocalActivityPartecipationId.
                        int ids = Briteria.Storage.LocalEntityHelper.GetNewTimeStampId();

                        DB_ActivityPartecipation oPartInsert = new DB_ActivityPartecipation();
                        oPartInsert.ScheduledActivityId =
                            ((CmdSetSchedActPartecipation)Command).ScheduledActivityId;
                        // The existence check above uses AppSettings.CurrentUser.UserId, while the
                        // inserted row takes its UserId from the command.
                        oPartInsert.UserId = ((CmdSetSchedActPartecipation)Command).UserId;
                        oPartInsert.ActivityPartecipationId = ids;
                        oPartInsert.LocalActivityPartecipationId = ids;
                        oPartInsert.Dirty = true;
                        await Briteria.DBManager.Database.Database.DB.InsertAutoPKAsync(oPartInsert);
                    }
                    break;
                // Each CheckedStep is inserted or updated in DB_ActivityStepState. A row counts as
                // existing when it matches the activity, the StepId and the current user.
                case "CmdSetSchedActPartecipationStep":
                    await checkUserParticipation(((CmdSetSchedActPartecipationStep)Command).ScheduledActivityId,
                                                     AppSettings.CurrentUser.UserId, CommandType,
						((CmdSetSchedActPartecipationStep)Command).Token);
                    var oSteps = await Briteria.DBManager.Database.Database.DB.TableAsync<DB_ActivityStepState>();
                    foreach (CheckedStep chksteps in ((CmdSetSchedActPartecipationStep)Command).CheckedSteps)
                    {
                        if (!oSteps.Where((s) => s.ScheduledActivityId == ((CmdSetSchedActPartecipationStep)Command).ScheduledActivityId
                                          && s.StepId == chksteps.StepId
                                          && s.UserId == AppSettings.CurrentUser.UserId
                                         ).Any())
                        {
                            DB_ActivityStepState oStep = new DB_ActivityStepState();
                            oStep.ScheduledActivityId = ((CmdSetSchedActPartecipationStep)Command).ScheduledActivityId;
                            // StepChecked is a nullable bool: null maps to None, true to Pass and
                            // false to Fail.
                            if (!chksteps.StepChecked.HasValue)
                            {
                                oStep.State = StepCheckState.None;
                            }
                            else
                            {
                                if (chksteps.StepChecked == true)
                                {
                                    oStep.State = StepCheckState.Pass;
                                }
                                else {
                                    oStep.State = StepCheckState.Fail;
                                }
                            }
                            // A new row starts at Version 0 with a fresh LocalToken, no conflict
                            // data and no LastModify. StateLastModify is not set on this path.
                            oStep.ConflictedState = null;
                            oStep.ConflictedStateLastModify = null;
                            oStep.Dirty = true;
                            oStep.Version = 0;
                            oStep.LocalToken = Guid.NewGuid();
                            oStep.LastModify = null;
                            oStep.StepId = chksteps.StepId;
                            oStep.Note = chksteps.Note;
                            oStep.UserId = AppSettings.CurrentUser.UserId;
                            Briteria.DBManager.Database.Database.DB.Insert(oStep,true);
                        }
                        else
                        {
                            var oChangedStep = oSteps.Where((s) => s.ScheduledActivityId ==
                                                    ((CmdSetSchedActPartecipationStep)Command).ScheduledActivityId
                                                    && s.StepId == chksteps.StepId
                                                    && s.UserId == AppSettings.CurrentUser.UserId
                                        ).FirstOrDefault();
                            // The update path changes State and Note only, leaving StateLastModify
                            // and Version untouched.
                            oChangedStep.Dirty = true;
                            if (!chksteps.StepChecked.HasValue)
                            {
                                oChangedStep.State = StepCheckState.None;
                            }
                            else
                            {
                                if (chksteps.StepChecked.Value == true)
                                {
                                    oChangedStep.State = StepCheckState.Pass;
                                }
                                else
                                {
                                    oChangedStep.State = StepCheckState.Fail;
                                }
                            }
                            // Notes are appended with no separator. An existing "a" plus an
                            // incoming "b" gives "ab", and a null existing note plus "b" gives
                            // "b". A null or empty incoming note leaves the stored note unchanged.
                            if (!String.IsNullOrEmpty(chksteps.Note))
                            {
                                oChangedStep.Note += chksteps.Note;
                            }
                            Briteria.DBManager.Database.Database.DB.Update(oChangedStep);
                        }
                    }
                    break;
                // This is the same insert-or-update as CmdSetSchedActPartecipationStep for a
                // single step, except that StateLastModify is taken from CheckedUtcDate on both
                // paths.
                case "CmdSetSchedActSingleStep":
                    await checkUserParticipation(((CmdSetSchedActSingleStep)Command).ScheduledActivityId,
                                                AppSettings.CurrentUser.UserId, CommandType,
                        ((CmdSetSchedActSingleStep)Command).Token);
                    var allSteps = await Briteria.DBManager.Database.Database.DB.TableAsync<DB_ActivityStepState>();
                    if (!allSteps.Where((s) => s.ScheduledActivityId == ((CmdSetSchedActSingleStep)Command).ScheduledActivityId
                                          && s.StepId == ((CmdSetSchedActSingleStep)Command).CheckedStep.StepId
                                          && s.UserId == AppSettings.CurrentUser.UserId
                                         ).Any())
                    {
                        DB_ActivityStepState oStep = new DB_ActivityStepState();
                        oStep.ScheduledActivityId = ((CmdSetSchedActSingleStep)Command).ScheduledActivityId;
                        if (!((CmdSetSchedActSingleStep)Command).CheckedStep.StepChecked.HasValue)
                        {
                            oStep.State = StepCheckState.None;
                        }
                        else
                        {
                            if (((CmdSetSchedActSingleStep)Command).CheckedStep.StepChecked == true)
                            {
                                oStep.State = StepCheckState.Pass;
                            }
                            else
                            {
                                oStep.State = StepCheckState.Fail;
                            }
                        }
                        oStep.ConflictedState = null;
                        oStep.ConflictedStateLastModify = null;
                        oStep.Dirty = true;
                        oStep.Version = 0;
                        oStep.LocalToken = Guid.NewGuid();
                        oStep.LastModify = null;
                        oStep.StepId = ((CmdSetSchedActSingleStep)Command).CheckedStep.StepId;
                        oStep.Note = ((CmdSetSchedActSingleStep)Command).CheckedStep.Note;
                        oStep.StateLastModify = ((CmdSetSchedActSingleStep)Command).CheckedStep.CheckedUtcDate;

                        oStep.UserId = AppSettings.CurrentUser.UserId;
                        await Briteria.DBManager.Database.Database.DB.InsertAsync(oStep, true);
                    }
                    else
                    {
                        // update step state
                        var oStepToUpt = allSteps.Where((s) => s.ScheduledActivityId == ((CmdSetSchedActSingleStep)Command).ScheduledActivityId
                                          && s.StepId == ((CmdSetSchedActSingleStep)Command).CheckedStep.StepId
                                          && s.UserId == AppSettings.CurrentUser.UserId
                                         ).FirstOrDefault();
                        oStepToUpt.Dirty = true;
                        if (!((CmdSetSchedActSingleStep)Command).CheckedStep.StepChecked.HasValue)
                        {
                            oStepToUpt.State = StepCheckState.None;
                        }
                        else
                        {
                            if (((CmdSetSchedActSingleStep)Command).CheckedStep.StepChecked == true)
                            {
                                oStepToUpt.State = StepCheckState.Pass;
                            }
                            else
                            {
                                oStepToUpt.State = StepCheckState.Fail;
                            }
                        }
                        // Here the note is overwritten rather than appended, so a null or empty
                        // incoming note replaces the stored one.
                        oStepToUpt.Note = ((CmdSetSchedActSingleStep)Command).CheckedStep.Note;
                        oStepToUpt.StateLastModify = ((CmdSetSchedActSingleStep)Command).CheckedStep.CheckedUtcDate;
                        await Briteria.DBManager.Database.Database.DB.UpdateAsync(oStepToUpt);
                    }
                    break;
                // The match uses the command's UserId, not the current user. Every detail field is
                // then copied onto the existing row or onto a new one.
                case "CmdSetSchedActPartecipationDetail":
                    var oParts = await Briteria.DBManager.Database.Database.DB.TableAsync<DB_ActivityPartecipation>();
                    if (oParts.Where((s) => s.ScheduledActivityId ==
                            ((CmdSetSchedActPartecipationDetail)Command).ScheduledActivityId &&
                            s.UserId == ((CmdSetSchedActPartecipationDetail)Command).UserId
                            ).Any())
                    {
                        var oUpdPart = oParts.Where((s) => s.ScheduledActivityId ==
                            ((CmdSetSchedActPartecipationDetail)Command).ScheduledActivityId &&
                            s.UserId == ((CmdSetSchedActPartecipationDetail)Command).UserId
                            ).FirstOrDefault();
                        oUpdPart.Dirty = true;
                        oUpdPart.Date = ((CmdSetSchedActPartecipationDetail)Command).UtcDate;
                        oUpdPart.Note = ((CmdSetSchedActPartecipationDetail)Command).Note;
                        // The command's Hours value fills the Hour column.
                        oUpdPart.Hour = ((CmdSetSchedActPartecipationDetail)Command).Hours;
                        oUpdPart.Minute = ((CmdSetSchedActPartecipationDetail)Command).Minute;
                        oUpdPart.HourExtra = ((CmdSetSchedActPartecipationDetail)Command).HourExtra;
                        oUpdPart.Km = ((CmdSetSchedActPartecipationDetail)Command).Km;
                        oUpdPart.Receipt = ((CmdSetSchedActPartecipationDetail)Command).Receipt;
                        oUpdPart.TravelGoingHour = ((CmdSetSchedActPartecipationDetail)Command).TravelGoingHour;
                        oUpdPart.TravelReturnHour = ((CmdSetSchedActPartecipationDetail)Command).TravelReturnHour;
                        oUpdPart.Vehicle = ((CmdSetSchedActPartecipationDetail)Command).Vehicle;
                        Briteria.DBManager.Database.Database.DB.Update(oUpdPart);
                    }
                    else
                    {
                        DB_ActivityPartecipation oPartInsert = new DB_ActivityPartecipation();
                        oPartInsert.Dirty = true;
                        // A new row gets ActivityPartecipationId 0 and is written with
                        // InsertAutoPK. LocalActivityPartecipationId is not set here, unlike the
                        // CmdSetSchedActPartecipation case.
                        oPartInsert.ActivityPartecipationId = 0;
                        oPartInsert.Date = ((CmdSetSchedActPartecipationDetail)Command).UtcDate;
                        oPartInsert.Note = ((CmdSetSchedActPartecipationDetail)Command).Note;
                        oPartInsert.Hour = ((CmdSetSchedActPartecipationDetail)Command).Hours;
                        oPartInsert.Minute = ((CmdSetSchedActPartecipationDetail)Command).Minute;
                        oPartInsert.HourExtra = ((CmdSetSchedActPartecipationDetail)Command).HourExtra;
                        oPartInsert.Km = ((CmdSetSchedActPartecipationDetail)Command).Km;
                        oPartInsert.Receipt = ((CmdSetSchedActPartecipationDetail)Command).Receipt;
                        oPartInsert.TravelGoingHour = ((CmdSetSchedActPartecipationDetail)Command).TravelGoingHour;
                        oPartInsert.TravelReturnHour = ((CmdSetSchedActPartecipationDetail)Command).TravelReturnHour;
                        oPartInsert.Vehicle = ((CmdSetSchedActPartecipationDetail)Command).Vehicle;


                        oPartInsert.ScheduledActivityId = ((CmdSetSchedActPartecipationDetail)Command).ScheduledActivityId;
                        oPartInsert.UserId = ((CmdSetSchedActPartecipationDetail)Command).UserId;
                        Briteria.DBManager.Database.Database.DB.InsertAutoPK(oPartInsert);
                    }
                    break;
                case "CmdCreateActivity":
                    break;
            }
            return true;
        }

        /// <summary>
        /// Serializes Command with BinaryFormatter, queues it with local time and ErrorReturned
        /// false, then blocks the calling thread for 500 ms.
        /// </summary>
        private void InsertCommand(string CommandType, object Command)
        {
            byte[] oCommand = null;
            MemoryStream oStream = new MemoryStream();
            BinaryFormatter oBinaryFormatter = new BinaryFormatter();
            oBinaryFormatter.Serialize(oStream, Command);
            // GetBuffer returns the stream's whole internal buffer, whose length can exceed the
            // number of bytes written.
            oCommand = oStream.GetBuffer();
            oStream.Close();

            DB_WritingComand oDBWritingComand = new DB_WritingComand()
            {
                CommandType = CommandType,
                Command = oCommand,
                TimeStamp = DateTime.Now,
                ErrorReturned = false
            };
            Briteria.DBManager.Database.Database.DB.Insert(oDBWritingComand, true);

            System.Threading.Thread.Sleep(500);
        }


        private async System.Threading.Tasks.Task checkUserParticipation(int ScheduledActivityId,
                                                                         int UserId, string CommandType, SessionToken _token)
        {
        }

        /// <summary>
        /// Returns every queued row ordered by TimeStamp ascending, oldest first, with each payload
        /// deserialized back to its object. Rows flagged with ErrorReturned are not filtered out,
        /// and an empty table yields an empty list.
        /// </summary>
        public async Task<List<CommandDBObject>> GetCommandFIFO()
        {

            List<DB_WritingComand> db_lcwriting = (await Briteria.DBManager.Database.Database.DB.TableAsync<DB_WritingComand>()).OrderBy(t => t.TimeStamp).ToList<DB_WritingComand>();

            List<CommandDBObject> lcwriting = new List<CommandDBObject>();
            foreach (DB_WritingComand db_writing in db_lcwriting)
            {
                MemoryStream oStream = new MemoryStream(db_writing.Command);
                BinaryFormatter oBinaryFormatter = new BinaryFormatter();
                // Each payload must be a BinaryFormatter stream. Bytes stored through the byte[]
                // overload in any other form make Deserialize throw and end the whole read.
                Object obj = oBinaryFormatter.Deserialize(oStream);
                oStream.Close();

                // Only the command, its type and its time reach the caller, and ErrorReturned and
                // ErrorMessage are dropped. DeleteCommand and SetCommandToErrorStatus therefore
                // rebuild rows from these three values alone.
                CommandDBObject o1 = new CommandDBObject()
                {
                    Command = obj,
                    CommandType = db_writing.CommandType,
                    Time=db_writing.TimeStamp
                };
                lcwriting.Add(o1);
            }


            return lcwriting;

        }

        /// <summary>
        /// Rebuilds a DB_WritingComand from the command's type, its time and a freshly reserialized
        /// payload, then hands it to DeleteAsync. ErrorReturned and ErrorMessage keep their default
        /// values.
        /// </summary>
        public Task DeleteCommand(CommandDBObject cmd)
        {
            byte[] oCommand = null;
            MemoryStream oStream = new MemoryStream();
            BinaryFormatter oBinaryFormatter = new BinaryFormatter();
            oBinaryFormatter.Serialize(oStream, cmd.Command);
            oCommand = oStream.GetBuffer();
            oStream.Close();

            DB_WritingComand toDeleteWritingCommand = new DB_WritingComand()
            {
                Command = oCommand,
                CommandType = cmd.CommandType,
                TimeStamp = cmd.Time
            };

            return Briteria.DBManager.Database.Database.DB.DeleteAsync(toDeleteWritingCommand);
        }

        /// <summary>
        /// Writes the command back through Insert with ErrorReturned true and the given message.
        /// The row is rebuilt from the command's type, its time and a reserialized payload, the
        /// same way DeleteCommand builds its row.
        /// </summary>
        public void SetCommandToErrorStatus(CommandDBObject cmd, string message)
        {
            byte[] oCommand = null;
            MemoryStream oStream = new MemoryStream();
            BinaryFormatter oBinaryFormatter = new BinaryFormatter();
            oBinaryFormatter.Serialize(oStream, cmd.Command);
            oCommand = oStream.GetBuffer();
            oStream.Close();

            DB_WritingComand oDBWritingComand = new DB_WritingComand()
            {
                Command = oCommand,
                CommandType = cmd.CommandType,
                TimeStamp = cmd.Time,
                ErrorReturned = true,
                ErrorMessage = message
            };
            Briteria.DBManager.Database.Database.DB.Insert(oDBWritingComand, true);
        }
    }
}
