using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using Briteria.Storage.Entities;
using rides.protocol;

namespace Briteria.Storage
{
    public class LastModifyAttribute : System.Attribute {
        public LastModifyAttribute()
            :base() {
        }
    }


    // wrapper class with nice and useful methods
    internal class EntityHelper
    {
        #region align entity

        /// <summary>
        /// Aligns the db entity with protocol entity.
        /// </summary>
        /// <param name="dbScheduled">Db scheduled.</param>
        /// <param name="scheduled">Protocol scheduled.</param>
        /// <param name="fromServer">If set to <c>true</c> that data comes from server.</param>
        /// <param name="isNewEntity">If set to <c>true</c> that data represents a new Entity.</param>
        public static void AlignDbEntityWithProtocolEntity(ref DB_ScheduledActivity dbScheduled, ScheduledActivity scheduled, bool fromServer, bool isNewEntity)
        {
            dbScheduled.ActivityId = scheduled.ActivityId;
            dbScheduled.InsertByOperator = scheduled.ActivityInsertByOperator;
            dbScheduled.Ticket = scheduled.Ticket;
            dbScheduled.ScheduledActivityName = scheduled.ScheduledActivityName;
            dbScheduled.ShortDescr = scheduled.ActivityShortDescr;
            dbScheduled.LongDescr = scheduled.ActivityLongDescr;
            dbScheduled.NoteParticularAttention = scheduled.ActivityNoteParticularAttention;
            dbScheduled.NoteSparePartsNeeded = scheduled.ActivityNoteSparePartsNeeded;
            dbScheduled.NoteTools = scheduled.ActivityNoteTools;
            dbScheduled.ActivityTypeId = scheduled.ActivityTypeId;
            dbScheduled.CategoryId = scheduled.CategoryId ?? 0;
            dbScheduled.RideId = scheduled.RideId ?? 0;
            dbScheduled.UrgencyCodeId = scheduled.UrgencyCodeId;
            dbScheduled.Conflicted = scheduled.Conflicted;
            dbScheduled.ExecutionDate = scheduled.ExecutionDate;
            dbScheduled.ScheduledActivityId = scheduled.ScheduledActivityId;

            // logica INSERT/UPDATE records:
            //  * in caso di INSERT i valori sono sempre copiati sul database senza nessuna opportunità di merge/conflitto: 
            //     il primo record che viene inserito vince sempre. 
            //     Il secondo record inserito sarà considerato immediatamente un conflitto.    
            //  * in caso di UPDATE controllo l'eventuale incompatibilità dello stato sul database
            //     in caso di incompatibilità (e il record nel database sia "Dirty = true"
            //     allora lo stato viene rilevato come conflitto e il valore salvato in "ConflictedState" e "ConflictedStateLastModify" rispettivamente
            //    in caso di compatibilità dello stato il record viene aggiornato aggiornato
            if (isNewEntity) {
                // first state or entity came from navigation. We don't ned conflict resolution
                dbScheduled.State = scheduled.State;
                dbScheduled.StateLastModify = scheduled.StateLastModify;
                dbScheduled.ConflictedState = null;
                dbScheduled.ConflictedStateLastModify = null;
            } else if (fromServer) {
                if (dbScheduled.Dirty && ((dbScheduled.ConflictedState != null && dbScheduled.ConflictedState != scheduled.State)
                                           || (dbScheduled.ConflictedState == null && dbScheduled.State != scheduled.State))) {
                    // record has been already changed on the database. this is a conflict
                    if (dbScheduled.ConflictedState == null) {
                        dbScheduled.ConflictedState = dbScheduled.State;
                        dbScheduled.ConflictedStateLastModify = dbScheduled.StateLastModify;
                    }
                    dbScheduled.State = scheduled.State;
                    dbScheduled.StateLastModify = scheduled.StateLastModify;

                } else {
                    dbScheduled.State = scheduled.State;
                    dbScheduled.StateLastModify = scheduled.StateLastModify;
                    dbScheduled.ConflictedState = null;
                    dbScheduled.ConflictedStateLastModify = null;
                }
            } else {
                if (scheduled.State != dbScheduled.State) {
                    // because we are setting Dirty = true, this value will not be updated on db, but is rather used to know the state on which the conflict arouse
                    dbScheduled.ConflictedState = scheduled.State;
                    dbScheduled.ConflictedStateLastModify = scheduled.StateLastModify;
                } else {
                    dbScheduled.State = scheduled.State;
                    dbScheduled.StateLastModify = scheduled.StateLastModify;
                    dbScheduled.ConflictedState = null;
                    dbScheduled.ConflictedStateLastModify = null;
                }
            }


            if (fromServer) {
                dbScheduled.Version = scheduled.Version;
                dbScheduled.LastModify = scheduled.LastModify;
            }
            else
                dbScheduled.Dirty = true;
        }

        /// <summary>
        /// Aligns the db entity with protocol entity.
        /// </summary>
        /// <param name="dbPartecipation">Db partecipation.</param>
        /// <param name="partecipation">Protocol partecipation.</param>
        /// <param name="fromServer">If set to <c>true</c> that data comes from server.</param>
        public static void AlignDbEntityWithProtocolEntity(ref DB_ActivityPartecipation dbPartecipation, ActivityPartecipation partecipation, bool fromServer)
        {
            if (!fromServer || (partecipation.Version > dbPartecipation.Version))
            {
                dbPartecipation.ActivityPartecipationId = partecipation.ActivityPartecipationId;
                dbPartecipation.Hour = partecipation.Hour;
                dbPartecipation.Minute = partecipation.Minute;
                dbPartecipation.Note = partecipation.Note;
                dbPartecipation.Date = partecipation.Date;
                dbPartecipation.TravelGoingHour = partecipation.TravelGoingHour;
                dbPartecipation.TravelReturnHour = partecipation.TravelReturnHour;
                dbPartecipation.HourExtra = partecipation.HourExtra;
                dbPartecipation.Km = partecipation.Km;
                dbPartecipation.Receipt = partecipation.Receipt;
                dbPartecipation.Vehicle = partecipation.Vehicle;
            }

            if (fromServer)
            {
                dbPartecipation.Version = partecipation.Version;
                dbPartecipation.LastModify = partecipation.LastModify;
           }
            else
                dbPartecipation.Dirty = true;
        }

        /// <summary>
        /// Aligns the db entity with protocol entity.
        /// </summary>
        /// <param name="dbStep">Db step.</param>
        /// <param name="step">Protocol step.</param>
        /// <param name="fromServer">If set to <c>true</c> that data comes from server.</param>
        public static void AlignDbEntityWithProtocolEntity(ref DB_ActivityStep dbStep, ActivityStep step, bool fromServer)
        {
            dbStep.Index = step.Index;
            dbStep.ShortDescr = step.ShortDescr;
            dbStep.LongDescr = step.LongDescr;
            dbStep.PictureRequired = step.PictureRequired;
            dbStep.Attach1 = step.Attach1;
            dbStep.Attach2 = step.Attach2;
            dbStep.Attach3 = step.Attach3;
            dbStep.Attach4 = step.Attach4;
            dbStep.DescrizioneMisura = step.DescrizioneMisura;
            dbStep.ValoreMassimo = step.ValoreMassimo;
            dbStep.ValoreMinimo = step.ValoreMinimo;



        }

        /// <summary>
        /// Aligns the db entity with protocol entity.
        /// </summary>
        /// <param name="dbState">Db state.</param>
        /// <param name="state">State.</param>
        public static void AlignDbEntityWithProtocolEntity(ref DB_ActivityStepState dbState, ActivityPartecipationStep state,
                                                            bool fromServer, bool isNewEntity, int currentUserId)
        {
            dbState.ValoreMisurato = state.ValoreMisurato;

            if (!fromServer || state.Version > dbState.Version) {
                dbState.Note = state.Note;
            }

            // State management:
            // out of office the state of each checkpoint is:
            // 0 =>  Do Not Know --> entity is new (there is no conflict)
            // 1 =>  OK
            // 2 =>  NOT OK
            // 3, 4 or 5 =>  the protcol host has set the status to 3 or 4 or 5. Activity is no longer modifiable   
            // the state 3,4,5 is managed at a higher level; here we ave only to manage records with state 0,1 or 2


            if (isNewEntity) {
                
                // this is a new entity --> first state. No conflict management is required
                dbState.State = state.State;
                dbState.StateLastModify = state.CheckedUtcDate;
                dbState.ConflictedState = null;
                dbState.ConflictedStateLastModify = null;
            }
            else if (!fromServer) {
                if (dbState.State != state.State) {
                    // because we are setting Dirty = true, this value will not be updated on db
                    // members State and ConflictedState must always have different values, so that this entity be
                    // considered in conflict
                    // this value will be taken in charge of server code
                    dbState.ConflictedState = state.State;
                    dbState.ConflictedStateLastModify = state.CheckedUtcDate;
                } else {
                    // same value on DB and incoming values ==> no conflict
                    dbState.State = state.State;
                    dbState.StateLastModify = state.CheckedUtcDate;
                    dbState.ConflictedState = null;
                    dbState.ConflictedStateLastModify = null;
                }
            }
            else if (state.Version > dbState.Version) {

                if (!state.ResolvedByAdmin && dbState.UserId == currentUserId
                    && ((dbState.ConflictedState != null && dbState.ConflictedState != state.State)
                        || (dbState.ConflictedState == null && dbState.State != state.State)))
                {
                    // this is data came from server. This device has an entity already
                    // a conflict occured 
                    // Due to incoming state we have to set a conflict anyway
                    if (dbState.ConflictedState == null)
                    {
                        dbState.ConflictedState = dbState.State;
                        dbState.ConflictedStateLastModify = dbState.StateLastModify;
                    }
                    dbState.State = state.State;
                    dbState.StateLastModify = state.CheckedUtcDate;
                }
                else
                {
                    // no conflict. store changes
                    dbState.State = state.State;
                    dbState.StateLastModify = state.CheckedUtcDate;
                    dbState.ConflictedState = null;
                    dbState.ConflictedStateLastModify = null;
                }



                if (dbState.UserId == currentUserId)
                {
                    // the user sent this activity to the protocol
                    // it's enough that any conflicted check point changed can be resolved in favour of conflicted values

                    if (dbState.ConflictedState != null)
                    {
                        if(dbState.ConflictedState == 0 || dbState.State == 0)
                        {
                            // the checkpoint is reset
                            // state must be reset to 0
                            if(dbState.ConflictedState == 0)
                            {
                                dbState.ConflictedState = null;
                                dbState.ConflictedStateLastModify = null;

                            }
                            else
                            {
                                dbState.State = (StepCheckState)dbState.ConflictedState;
                                dbState.StateLastModify = dbState.ConflictedStateLastModify.Value;
                                dbState.ConflictedState = null;
                                dbState.ConflictedStateLastModify = null;
                            }
                        }
                    }
                }
                
            }

            // record state:
            // isDirty = true --> no send from server to mobi. This entity has been modified but not sent yet to the Exchange server
            // isDirty = false --> comes from server
            // ResolvedByAdmin = true --> the record update must not be send to the mobile
            
            if (fromServer) {
                dbState.Version = state.Version;
                dbState.LastModify = state.LastModify;
                if (state.ResolvedByAdmin)
                    dbState.Dirty = false;
            } else {
                dbState.Dirty = true;
            }
        }

        /// <summary>
        /// Aligns the db entity with protocol entity.
        /// </summary>
        /// <param name="dbUsage">Db usage.</param>
        /// <param name="usage">Usage.</param>
        /// <param name="fromServer">If set to <c>true</c> that data comes from server.</param>
        public static void AlignDbEntityWithProtocolEntity(ref DB_ActivityPartecipationUsage dbUsage, ActivityPartecipationUsage usage, bool fromServer)
        {
            if (!fromServer || (usage.Version > dbUsage.Version))
            {
                dbUsage.ActivityPartecipationId = usage.ActivityPartecipationId;
                dbUsage.ToolId = usage.ToolId;
                dbUsage.WarehouseId = usage.WarehouseId;
                dbUsage.UsedQty = usage.UsedQty;
            }

            if (fromServer)
            {
                dbUsage.Version = usage.Version;
                dbUsage.LastModify = usage.LastModify;
            }
            else
                dbUsage.Dirty = true;
        }

        private static bool IsFinishedApprovingSigning(int val)
        {
            var closedValue = 3;
            var signedValue = 4;
            var closedWaitSigValue = 5;
            if ((val == closedValue || val == signedValue || val == closedWaitSigValue))
                return true;

            return false;
        }

        public static bool IsFinishedApprovingSigning(ActivityState enumValue)
        {
            return IsFinishedApprovingSigning((ActivityState?)enumValue);
        }

        public static bool IsFinishedApprovingSigning(ActivityState? enumValue)
        {
            return enumValue != null 
                && IsFinishedApprovingSigning((int)enumValue);
        }

        #endregion

        #region custom attribute management



        /// <summary>
        /// Returns the first instance of specified first custom attribute type for class.
        /// </summary>
        /// <returns>The first instance of specified first custom attribute type for class.</returns>
        public static A GetAttribute<T,A>() where A: class
        {
            return typeof(T)
                .GetCustomAttributes(typeof(A), true)
                .FirstOrDefault() as A;
        }

        public static Dictionary<string, object> GetAttributesByName<T>()
        {
            return typeof(T).GetProperty("Name").GetCustomAttributes(true).ToDictionary(a => a.GetType().Name, a => a);
        }

        /// <summary>
        /// Returns the first instance of specified first custom attribute type for property.
        /// </summary>
        /// <returns>The first instance of specified first custom attribute type for property.</returns>
        /// <param name="propertyName">Name of target property.</param>
        public static A GetAttribute<T, A> (string propertyName)
        {
            return typeof(T)
                  .GetProperty(propertyName)
                  .GetCustomAttributes(true)
                  .OfType<A>().FirstOrDefault();
        }

        /// <summary>
        /// Returns the properties of the class that are marked with the specified attribute type.
        /// </summary>
        /// <returns>The properties marked with the attribute.</returns>
        public static IEnumerable<PropertyInfo> GetProperiesWithAttribute<T,A>()
        {

            return (from prop in typeof(T).GetProperties()
                    where Attribute.IsDefined(prop, typeof(A))
                    select prop);
        }

        public static string GetTableName<T>()
        {
            // restituisce la prima istanza che trova della classe SQLite.TableAttribute
            return GetAttribute<T,SQLite.TableAttribute> ()?.Name;
        }

        public static string GetLastModifyPropName<T>() {
            return GetProperiesWithAttribute<T, LastModifyAttribute>().First().Name;
        }

        public static PropertyInfo GetKeyProp<T> () {
            return GetProperiesWithAttribute<T, PrimaryKeyAttribute>().First();
        }

        public static string GetKeyColumnName<T> () {
            PropertyInfo prop = GetKeyProp<T>();
            return GetAttribute<T, SQLite.ColumnAttribute>(prop.Name) == null ? prop.Name : GetAttribute<T, SQLite.ColumnAttribute>(prop.Name).Name;
        }



        #endregion
    }
}
