using System;
using System.Linq;
using SQLite;
using System.Collections.Generic;
using Briteria.Storage.Entities;
using System.IO;
using Briteria.Storage.Repositories;

namespace Briteria.Storage
{
    /// <summary>
    /// Keeps the path of the service database, which lists the parks, and opens, creates and
    /// upgrades each user's database for a park. Every connection passes true as the last
    /// sqlite-net constructor argument, so DateTime values are stored as ticks. A connection opened
    /// another way would read those columns wrongly.
    /// </summary>
    public class StorageManager
    {
        public const string ServiceDbFileName = "ServiceDB.db";
        private string _serviceDbFilePath;

        //L'ultima versione del database disponibile
        private string LAST_DATABASE_VERSION = "5.1.21";

        /// <summary>
        /// Brings the user database of the park in use up to LAST_DATABASE_VERSION. Throws
        /// InvalidOperationException when no park is in use. A missing or empty stored version
        /// counts as 0.0.0, so every step below runs. A stored string that Version cannot parse
        /// throws before any change is made.
        /// </summary>
        public void UpgradeDatabaseIfNecessary(int userId)
        {
            //apro la conessione
            SQLiteConnection DbConn = NewDbConnection(userId);

            UtilDbRepo utilDbRepo = new UtilDbRepo(DbConn);

            //leggo la versione del db dalla tabella apposita
            string dbVersion = utilDbRepo.GetDbVersion();

            // se nullo vuol dire che è vecchissimo
            if (string.IsNullOrEmpty(dbVersion))
                dbVersion = "0.0.0";

            // la versione del database attuale
            Version version = new Version(dbVersion);

            // la versione alla quale vogliamo arrivare
            Version lastVersion = new Version(LAST_DATABASE_VERSION);

            // Version compares component by component as numbers, so 5.1.9 is lower than 5.1.14. A
            // plain string comparison would get that wrong.
            Version newDbVersion = null;

            //La versione nuova è maggiore di quella attuale quindi
            //devo fare un upgrade della struttura del db
            if (lastVersion.CompareTo(version) > 0)
            {
                // The steps must stay in ascending order. Each takes the version returned by the
                // one before, runs only if that is lower than its own target, then records its
                // target. A database at 5.1.18 passes 5.1.14 through 5.1.18 unchanged and runs
                // 5.1.19, 5.1.20 and 5.1.21. A new step goes at the end, and LAST_DATABASE_VERSION
                // must be raised to its target or the check above skips the whole chain.
                newDbVersion = Upgrade_to_5_1_14(DbConn, version, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_15(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_16(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_17(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_18(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_19(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_20(DbConn, newDbVersion, utilDbRepo);
                newDbVersion = Upgrade_to_5_1_21(DbConn, newDbVersion, utilDbRepo);


            }

        }

        /// <summary>
        /// Every change is guarded by an existence check. The step can therefore run on a database
        /// that already has part of this schema, or again after a run that threw before the version
        /// was recorded.
        /// </summary>
        private Version Upgrade_to_5_1_14(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.14");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.14
                /*
                 * Upgrade vecchissimo database. Creazione di alcune delle tabelle presenti nel database
                 * se non sono già presenti e relative colonne se nel database ci sono tabelle già presenti.
                 */

                if (CheckIfTableExist(conn, "Tool") && !CheckIfColumnExist(conn, "Tool", "Um"))
                    conn.Execute("ALTER TABLE Tool ADD COLUMN Um varchar");

                // Tool and Attachment are not created by this step, so their columns are added
                // only where the table already exists.
                if (CheckIfTableExist(conn, "Attachment") && !CheckIfColumnExist(conn, "Attachment", "IsGenericSparePart"))
                    conn.Execute("ALTER TABLE Attachment ADD COLUMN IsGenericSparePart integer");

                if (!CheckIfTableExist(conn, "Activity_Suggested_Tool")) {
                    conn.CreateTable<DB_Activity_Suggested_Tool>();
                }

                if (!CheckIfTableExist(conn, "ActivityPartecipationUsage")) {
                    conn.CreateTable<DB_ActivityPartecipationUsage>();
                }

                // ScheduledActivity is created only further down, so here the column is added only
                // if the table is already there.
                if (CheckIfTableExist(conn, "ScheduledActivity") && !CheckIfColumnExist(conn, "ScheduledActivity", "LocalScheduledActivityId"))
                    conn.Execute("ALTER TABLE ScheduledActivity ADD COLUMN LocalScheduledActivityId integer");

                // A table must exist before its columns are checked. On a missing table table_info
                // returns no rows, the column looks absent and the ALTER TABLE that follows fails.
                if (!CheckIfTableExist(conn, "ActivityPartecipation")) {
                    conn.CreateTable<DB_ActivityPartecipation>();
                }

                if (!CheckIfColumnExist(conn, "ActivityPartecipation", "LocalScheduledActivityId"))
                    conn.Execute("ALTER TABLE ActivityPartecipation ADD COLUMN LocalScheduledActivityId integer");

                if (!CheckIfColumnExist(conn, "ActivityPartecipation", "LocalActivityPartecipationId"))
                    conn.Execute("ALTER TABLE ActivityPartecipation ADD COLUMN LocalActivityPartecipationId integer");

                if (!CheckIfTableExist(conn, "ActivityStep")) {
                    conn.CreateTable<DB_ActivityStep>();
                }

                if (!CheckIfColumnExist(conn, "ActivityStep", "LocalStepId"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN LocalStepId integer");

                if (!CheckIfColumnExist(conn, "ActivityStep", "LocalScheduledActivityId"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN LocalScheduledActivityId integer");

                if (!CheckIfTableExist(conn, "ActivityStepState")) {
                    conn.CreateTable<DB_ActivityStepState>();
                }

                if (!CheckIfColumnExist(conn, "ActivityStepState", "LocalStepId"))
                    conn.Execute("ALTER TABLE ActivityStepState ADD COLUMN LocalStepId integer");

                if (!CheckIfColumnExist(conn, "ActivityStepState", "LocalScheduledActivityId"))
                    conn.Execute("ALTER TABLE ActivityStepState ADD COLUMN LocalScheduledActivityId integer");

                if (!CheckIfTableExist(conn, "SparePart_Tool")) {
                    conn.CreateTable<DB_SparePart_Tool>();
                }

                //ATTENZIONE che se sono in questo caso vuol dire che la tabella è stata 
                //appena creata e quindi posso evitare di aggiungere la colonna e l'indice
                if (!CheckIfColumnExist(conn, "SparePart_Tool", "SP_NumInTab")) {
                    //Alcuni tag del bar-code hanno dei tag SP che contengono due valori:
                    //uno è quello di accesso al database e l'altro è un codice alfanumerico non riportato su database:
                    //per evitare problemi di chiave aggiungo questo nuovo campo
                    conn.Execute("ALTER TABLE SparePart_Tool ADD COLUMN SP_NumInTab varchar");
                    // CREATE INDEX without IF NOT EXISTS fails when the name is taken. The old
                    // index is therefore dropped first and rebuilt with SP_NumInTab in the key.
                    conn.Execute("DROP INDEX IF EXISTS SparePart_Tool_Id");
                    conn.Execute("CREATE INDEX SparePart_Tool_Id ON SparePart_Tool (SparePartId,ToolId,SP_NumInTab)");
                }

                if (!CheckIfTableExist(conn, "Warehouse_Tool")) {
                    conn.CreateTable<DB_Warehouse_Tool>();
                }

                if (!CheckIfTableExist(conn, "Warehouse")) {
                    conn.CreateTable<DB_Warehouse>();
                }

                if (!CheckIfColumnExist(conn, "ActivityPartecipation_Usage", "WarehouseId")) {
                    conn.Execute("ALTER TABLE ActivityPartecipation_Usage  ADD COLUMN WarehouseId integer");
                }

                if (!CheckIfTableExist(conn, "Activity_SparePart")) {
                    conn.CreateTable<DB_Activity_SparePart>();
                }

                //ATTENZIONE che se sono in questo caso vuol dire che la tabella è stata 
                //appena creata e quindi posso evitare di aggiungere la colonna e l'indice
                if (!CheckIfColumnExist(conn, "Activity_SparePart", "NumbInTab")) {
                    // In Activity_SparePart (V29)
                    //Alcuni tag del bar-code hanno dei tag SP che contengono due valori:
                    //uno è quello di accesso al database e l'altro è un codice alfanumerico non riportato su database:
                    //per evitare problemi di chiave aggiungo questo nuovo campo
                    conn.Execute("ALTER TABLE Activity_SparePart ADD COLUMN NumbInTab varchar");
                    // As for SparePart_Tool: drop the index, then rebuild it with NumbInTab as its
                    // last column.
                    conn.Execute("DROP INDEX IF EXISTS Activity_SparePart_Id");
                    conn.Execute("CREATE INDEX Activity_SparePart_Id ON Activity_SparePart (ActivityId,SparePartId,ToolId,NumbInTab)");
                }

                if (!CheckIfTableExist(conn, "ScheduledActivity")) {
                    conn.CreateTable<DB_ScheduledActivity>();
                }

                if (!CheckIfColumnExist(conn, "ScheduledActivity", "LockedBySync"))
                    conn.Execute("ALTER TABLE ScheduledActivity ADD COLUMN LockedBySync integer");

                if (!CheckIfColumnExist(conn, "ScheduledActivity", "LockedByGui"))
                    conn.Execute("ALTER TABLE ScheduledActivity ADD COLUMN LockedByGui integer");

                // The version is written only after every change above succeeded. If one throws,
                // the stored version stays lower and the whole step runs again on the next call.
                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }

            // Returning the input unchanged lets the following steps compare against the real
            // stored version.
            return dbVersion;
        }

        /// <summary>
        /// Each column has its own check, so a database holding only some of them gets just the
        /// missing ones.
        /// </summary>
        private Version Upgrade_to_5_1_15(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.15");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.15
                /*
                 * Upgrade vecchissimo database. Modifiche relative alle nuove colonne aggiornate all'atto della creazione del database.
                 */
                if (!CheckIfColumnExist(conn, "ActivityStep", "DescrizioneMisura"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN DescrizioneMisura varchar");
                if (!CheckIfColumnExist(conn, "ActivityStep", "ValoreMassimo"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN ValoreMassimo float");
                if (!CheckIfColumnExist(conn, "ActivityStep", "ValoreMinimo"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN ValoreMinimo float");
                if (!CheckIfColumnExist(conn, "ActivityStep", "Attach1"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN Attach1 integer");
                if (!CheckIfColumnExist(conn, "ActivityStep", "Attach2"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN Attach2 integer");
                if (!CheckIfColumnExist(conn, "ActivityStep", "Attach3"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN Attach3 integer");
                if (!CheckIfColumnExist(conn, "ActivityStep", "Attach4"))
                    conn.Execute("ALTER TABLE ActivityStep ADD COLUMN Attach4 integer");

                if (!CheckIfColumnExist(conn, "ActivityStepState", "ValoreMisurato"))
                    conn.Execute("ALTER TABLE ActivityStepState ADD COLUMN ValoreMisurato float");

                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }

        private Version Upgrade_to_5_1_16(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.16");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.16
                /*
                 * Upgrade vecchissimo database. Nuova tabella per le risposte alle domande finali su attività 
                 * selezionata e quindi se non ci sono vengono create
                 */
                if (!CheckIfTableExist(conn, "CustomFinalStepState"))
                {
                    conn.CreateTable<DB_CustomFinalStepState>();
                }
                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }

        private Version Upgrade_to_5_1_17(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.17");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.17
                /*
                 * Upgrade vecchissimo database. Nuova colonna RemarkIsMandatory per le risposte alle domande finali
                 * su attività selezionata e quindi se non c'è viene creata
                */
                if (!CheckIfColumnExist(conn, "CustomFinalStepState", "RemarkIsMandatory"))
                {
                    // "bit" is not a native SQLite type; by SQLite's type affinity rules the
                    // column gets NUMERIC affinity. The same holds for the Ticket column in
                    // 5.1.19.
                    conn.Execute("ALTER TABLE CustomFinalStepState ADD COLUMN RemarkIsMandatory bit");
                }
                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }

        private Version Upgrade_to_5_1_18(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.18");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.18
                /*
                 * Upgrade vecchissimo database. Nuova tabella e nuovi campi già inclusi nella creazione del database:
                 * se non sono già presenti questi vengono create
                 */
                if (!CheckIfTableExist(conn, "ActivityQueryLinkedTo"))
                {
                    conn.CreateTable<DB_ActivityQueryLinkedTo>();
                }

                if (!CheckIfColumnExist(conn,"ActivityData", "ValueReferenceTable"))
                {
                    conn.Execute("ALTER TABLE ActivityData ADD COLUMN ValueReferenceTable varchar");
                    
                }
                if (!CheckIfColumnExist(conn, "StepList", "Guid"))
                {
                    // UNIQUEIDENTIFIER also gets NUMERIC affinity. A GUID string that does not
                    // look like a number is kept as text.
                    conn.Execute("ALTER TABLE StepList ADD COLUMN Guid UNIQUEIDENTIFIER");
                }

                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }
        private Version Upgrade_to_5_1_19(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.19");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.19
                /*
                 * Upgrade vecchissimo database. Nuova colonna per il ticket (solo per app dati di una ticketazione),
                 * tabelle per supporto ticket già incluse nell'ultima versione del database.
                 * Quindi aggiungo se non sono ancora presenti.
                 */
                if (!CheckIfColumnExist(conn, "ScheduledActivity", "Ticket"))
                {
                    conn.Execute("ALTER TABLE ScheduledActivity ADD COLUMN Ticket bit");
                }


                // CreateUserDbIfNotExists does not create the Ticket tables, so every new user
                // database gets them from this step.
                if (!CheckIfTableExist(conn, "Ticket"))
                {
                    conn.CreateTable<DB_Ticket>();
                }
                if (!CheckIfTableExist(conn, "TicketStep"))
                {
                    conn.CreateTable<DB_TicketStep>();
                }

                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }
        private Version Upgrade_to_5_1_20(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.20");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.20
                /*
                 * Upgrade vecchissimo database. Aggiunto un campo all'interno di Scheduled_Activity per
                 * utilizzare la descrizione delle attività pianificate lato client e non quella di anagrafica
                 * attività lato work.
                 * Quindi aggiungo se non sono ancora presenti.
                 */
                if (!CheckIfColumnExist(conn, "ScheduledActivity", "ScheduledActivityName"))
                {
                    conn.Execute("ALTER TABLE ScheduledActivity ADD COLUMN ScheduledActivityName varchar");
                }

                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }

        private Version Upgrade_to_5_1_21(SQLiteConnection conn, Version dbVersion, UtilDbRepo repo)
        {
            Version version = new Version("5.1.21");

            //Se la versione è diversa da quella corrente faccio l'upgrade
            if (dbVersion.CompareTo(version) < 0)
            {
                #region Upgrade 5.1.21
                /*
                 * Upgrade vecchissimo database. Aggiunta tabella EntityFilterCode se non ancora presente
                 */
                if (!CheckIfTableExist(conn, "EntityFilterCode"))
                {
                    // CreateUserDbIfNotExists already creates EntityFilterCode, so on a new
                    // database only the version changes here.
                    conn.CreateTable<DB_EntityFilterCode>();
                }

                repo.SetDbVersion(version.ToString());
                #endregion
                return version;
            }
            return dbVersion;
        }

        private bool CheckIfTableExist(SQLiteConnection conn, string tableName)
        {
            // LIKE in SQLite is case-insensitive for ASCII letters and treats '_' as any single
            // character. A name like "SparePart_Tool" therefore also matches tables that differ in
            // case or at that position.
            string sql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name like ?";

            List<TableSupport> ListTable = conn.Query<TableSupport>(sql, tableName);


            return ListTable.Any();

        }

        private bool CheckIfColumnExist(SQLiteConnection conn, string tableName, string columnName)
        {
            string sql = "PRAGMA table_info(\"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\")";

            List<PragmaSupport> listPragma = conn.Query<PragmaSupport>(sql);

            // SQLite column names are case-insensitive, hence the ignore-case comparison. A null
            // columnName never matches.
            PragmaSupport find = listPragma.FirstOrDefault(l => l.name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));

            return find != null;
        }

        /// <summary>
        /// The property name must match the result column name, since query results are mapped to
        /// properties by name.
        /// </summary>
        private class TableSupport
        {
            public string name { get; set; }
        }

        private class PragmaSupport
        {
            public int cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public int notnull { get; set; }
            public object dflt_value { get; set; }
            public int pk { get; set; }
        }

        /// <summary>
        /// The service database stores no version. The column check alone decides, so this runs on
        /// every call and changes nothing once UserProfileId exists.
        /// </summary>
        public void UpgradeSystemDatabaseIfNecessary()
        {
            //apro la conessione
            SQLiteConnection serviceDbConn = NewServiceDbConnection();

            #region Upgrade 5.1.15
            
            if (!CheckIfColumnExist(serviceDbConn, "ParkUser", "UserProfileId"))
                serviceDbConn.Execute("ALTER TABLE ParkUser ADD COLUMN UserProfileId integer");

          
            #endregion
        }

        //GESTIONE DATABASE
        public StorageManager(string serviceDbFilePath)
        {
            // The three tables are created only when the file is missing. An existing file is used
            // as it is and brought up to date by UpgradeSystemDatabaseIfNecessary.
            _serviceDbFilePath = serviceDbFilePath;

            if (!System.IO.File.Exists(_serviceDbFilePath))
            {
                // Apro la connessione in scrittura
                SQLiteConnection conn = new SQLiteConnection(_serviceDbFilePath,
                                         SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite, true);
                conn.CreateTable<DB_ParkInfo>();
                conn.CreateTable<DB_ParkUser>();
                conn.CreateTable<DB_ParkAttachment>();
                conn.Close();
            }
        }

        //Park related method

        /// <summary>
        /// Ritorna l'informazione sul parco corrente recuperabile all'interno della tabella global info
        /// </summary>
        /// <returns></returns>
        public DB_ParkInfo GetParkInUse()
        {
            // Returns the first park flagged InUse, or null when none is; MarkParkAsInUse keeps at
            // most one flagged. Each call opens and closes its own connection.
            DB_ParkInfo currentParkInfo = null;
            SQLiteConnection conn = null;
            try
            {
                conn = NewServiceDbConnection();

                currentParkInfo = conn.Table<DB_ParkInfo>().FirstOrDefault(t => t.InUse);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return currentParkInfo;
        }

        /// <summary>
        /// Ritorna il record della tabella ParkInfo relativo al parco "parkName". Se null vuol dire che il parco non è stato mai usato
        /// </summary>
        /// <param name="parkName"></param>
        /// <returns></returns>
        public DB_ParkInfo GetParkInfo(string parkName)
        {
            DB_ParkInfo parkInfo = null;
            SQLiteConnection conn = null;
            try
            {
                conn = NewServiceDbConnection();

                // Null when no park with that name was ever added.
                parkInfo = conn.Table<DB_ParkInfo>().Where(t => t.ParkName == parkName).FirstOrDefault();
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return parkInfo;
        }

        /// <summary>
        /// Aggiunge un nuovo parco alla gestione. Nella tabella dei parchi nel database di servizio.
        /// Restituisce il record aggiunto
        /// </summary>
        /// <param name="parkName"></param>
        /// <returns></returns>
        public DB_ParkInfo AddPark(string parkName, string dbFileName, string dbBasePath)
        {
            DB_ParkInfo newParkInfo = null;

            SQLiteConnection conn = null;
            try
            {
                conn = NewServiceDbConnection();

                // InUse keeps its default false on the new record; MarkParkAsInUse selects it.
                // Nothing prevents two records with the same ParkName, and GetParkInfo then
                // returns only one of them.
                newParkInfo = new DB_ParkInfo()
                {
                    ParkName = parkName,
                    DbFileName = dbFileName,
                    DbBasePath = dbBasePath
                };

                conn.Insert(newParkInfo);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return newParkInfo;
        }

        /// <summary>
        /// Crea un nuovo database per l'utente e per il parco selezionato. Utile in caso si vada a connettere ad un nuovo parco.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dbInfo"></param>
        public void CreateUserDbIfNotExists(int userId, DB_ParkInfo dbInfo)
        {
            //verifico se la cartella per l'utente esiste, se no la creo
            String userPath = Path.Combine(dbInfo.DbBasePath, "u" + userId);
            // The layout is DbBasePath/u{userId}/DbFileName; for example, user 42 gets the folder
            // "u42" under the base path. DbExist, DbFolder and every NewDbConnection overload
            // build the same path.
            if (!System.IO.Directory.Exists(userPath))
            {
                System.IO.Directory.CreateDirectory(userPath);
            }
            //verifico se il database esiste, se no lo creo
            String fullPathDb = Path.Combine(userPath, dbInfo.DbFileName);
            // An existing file is left untouched even if it is older; UpgradeDatabaseIfNecessary
            // brings it up to date.
            if (!System.IO.File.Exists(fullPathDb))
            {
                // Apro la connessione in scrittura
                SQLiteConnection conn = new SQLiteConnection(fullPathDb,
                                         SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite, true);
                conn.CreateTable<DB_ScheduledActivity_User>();
                conn.CreateTable<DB_ActivityPartecipation>();
                conn.CreateTable<DB_ActivityPartecipationUsage>();
                conn.CreateTable<DB_ActivityStep>();
                conn.CreateTable<DB_ActivityType>();
                conn.CreateTable<DB_Activity_Group>();
                conn.CreateTable<DB_Attachment>();
                conn.CreateTable<DB_Content>();
                conn.CreateTable<DB_Discussion>();
                conn.CreateTable<DB_DiscussionReceiver>();
                conn.CreateTable<DB_DiscussionRead>();
                conn.CreateTable<DB_Message>();
                conn.CreateTable<DB_NotificationsArrived>();
                conn.CreateTable<DB_PartOfDay>();
                conn.CreateTable<DB_Category>();
                conn.CreateTable<DB_EntityFilterCode>();
                conn.CreateTable<DB_Ride>();
                conn.CreateTable<DB_ScheduledActivity>();
                conn.CreateTable<DB_ActivityStepState>();
                conn.CreateTable<DB_Tool>();
                conn.CreateTable<DB_SparePart>();
                conn.CreateTable<DB_SparePart_Tool>();
                conn.CreateTable<DB_Warehouse>();
                conn.CreateTable<DB_Warehouse_Tool>();
                conn.CreateTable<DB_Activity_SparePart>();
                conn.CreateTable<DB_Activity_Tool>();
                conn.CreateTable<DB_Activity_Suggested_Tool>();
                conn.CreateTable<DB_Ride_SparePart>();
                conn.CreateTable<DB_UrgencyCode>();
                conn.CreateTable<DB_User>();
                conn.CreateTable<DB_Group_User>();
                conn.CreateTable<DB_WritingComand>();
                conn.CreateTable<DB_NotificationUpdate>();
                conn.CreateTable<DB_UTCdate>();
                conn.CreateTable<DB_ScheduledActivity_User_Permission>();
                conn.CreateTable<DB_ActivityXML>();
                conn.CreateTable<DB_ActivityData>();
                conn.CreateTable<DB_StepList>();
                conn.CreateTable<DB_CustomStep>();
                conn.CreateTable<DB_CustomFinalStepState>();
                conn.CreateTable<DB_ActivityQueryLinkedTo>();
                conn.CreateTable<DB_Prop>();

                UtilDbRepo utilDbRepo = new UtilDbRepo(conn);
                // The new database is stamped 5.1.18 although it already holds later tables such
                // as EntityFilterCode. The upgrade then runs 5.1.19 to 5.1.21, whose guards add
                // only what is missing, such as the Ticket tables. Raising this stamp to 5.1.19 or
                // above would skip the Ticket tables, since they are not created here.
                utilDbRepo.SetDbVersion("5.1.18");

                //chiudo la connessione
                conn.Close();
            }
        }

        /// <summary>
        /// Verifica se il database esiste oppure no
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dbInfo"></param>
        public bool DbExist(int userId, DB_ParkInfo dbInfo)
        {
            //verifico se la cartella per l'utente esiste
            String userPath = Path.Combine(dbInfo.DbBasePath, "u" + userId);
            // A missing user folder already means no database, so the file is not looked up.
            if (!System.IO.Directory.Exists(userPath))
            {
                return false;
            }
            //verifico se il database esiste
            string fullPathDb = Path.Combine(userPath, dbInfo.DbFileName);
            return System.IO.File.Exists(fullPathDb);
        }

        /// <summary>
        /// Ritorna il path per il database dell'utente di riferimento e del parco di riferimento se esiste il database, se no restituisce null
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dbInfo"></param>
        /// <returns></returns>
        public string DbFolder(int userId, DB_ParkInfo dbInfo)
        {
            // The result is the full path of the database file, not of its folder; null when
            // DbExist is false.
            if (!DbExist(userId, dbInfo))
            {
                return null;
            }

            string dbfullPath = Path.Combine(Path.Combine(dbInfo.DbBasePath, "u" + userId), dbInfo.DbFileName);
            return dbfullPath;
        }

        /// <summary>
        /// Ho cambiato parco di riferimento. Imposto il nuovo parco e di conseguenza aggiorno i vari record in modo da avere
        /// sempre un solo parco come in uso
        /// </summary>
        /// <param name="parkInfoid"></param>
        public void MarkParkAsInUse(int parkInfoid)
        {
            // 0 is treated as no park and leaves every flag as it is.
            if (parkInfoid == 0)
            {
                return;
            }

            SQLiteConnection db = null;
            try
            {
                db = NewServiceDbConnection();
                db.RunInTransaction(() =>
                {
                    // Find returns null for an unknown id, so the assignment throws.
                    // RunInTransaction then rolls back, and no flag is cleared.
                    DB_ParkInfo currentPark = db.Find<DB_ParkInfo>(parkInfoid);
                    currentPark.InUse = true;

                    db.Update(currentPark);
                    // Clearing every other row in the same transaction leaves exactly one park in
                    // use, even if several were flagged before.
                    db.Execute("UPDATE ParkInfo SET InUse = ? WHERE _id <> ?", false, parkInfoid);
                });
            }
            finally
            {
                if (db != null)
                    db.Close();
            }
        }

        /// <summary>
        /// The caller owns the returned connection and must close it.
        /// </summary>
        public SQLiteConnection NewServiceDbConnection()
        {
            return new SQLiteConnection(_serviceDbFilePath, true);
        }

        public SQLiteAsyncConnection NewServiceAsyncDbConnection()
        {
            return new SQLiteAsyncConnection(_serviceDbFilePath, true);
        }

        /// <summary>
        /// Apre la connessione in scrittura con database di default sempre collegato all'utente e al parco corrente
        /// </summary>
        /// <returns></returns>
        public SQLiteConnection NewDbConnection(int userId)
        {
            // The park in use is read from the service database on each call, so a change made by
            // MarkParkAsInUse takes effect on the next connection.
            DB_ParkInfo currentPark = GetParkInUse();

            if (currentPark == null)
            {
                throw new InvalidOperationException("No park currently in use");
            }

            if (string.IsNullOrEmpty(currentPark.DbFileName)
                || string.IsNullOrEmpty(currentPark.DbBasePath))
            {
                throw new InvalidOperationException("Park data badly initialized");
            }

            return NewDbConnectionFromFile(Path.Combine(currentPark.DbBasePath, "u" + userId, currentPark.DbFileName));
        }

        /// <summary>
        /// Ritorna la connessione in scrittura passando come parametro il parco di riferimento. Se la informazione non esiste solleva un'eccezione
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="parkName"></param>
        /// <returns></returns>
        public SQLiteConnection NewDbConnection(int userId, string parkName)
        {
            DB_ParkInfo currentPark = GetParkInfo(parkName);

            if (currentPark == null
                || string.IsNullOrEmpty(currentPark.DbFileName)
                || string.IsNullOrEmpty(currentPark.DbBasePath))
            {
                throw new InvalidOperationException("Park data badly initialized");
            }

            return NewDbConnectionFromFile(Path.Combine(currentPark.DbBasePath, "u" + userId, currentPark.DbFileName));
        }

        /// <summary>
        /// There is no Create flag: a path with no file fails to open instead of creating an empty
        /// database. CreateUserDbIfNotExists must run first.
        /// </summary>
        public SQLiteConnection NewDbConnectionFromFile(string dbFilePath)
        {
            if (string.IsNullOrEmpty(dbFilePath))
            {
                throw new ArgumentNullException(dbFilePath);
            }

            return new SQLiteConnection(dbFilePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache, true);
        }

        /// <summary>
        /// Apre la connessione in scrittura con database di default sempre collegato all'utente e al parco corrente
        /// </summary>
        /// <returns></returns>
        public SQLiteAsyncConnection NewAsyncDbConnection(int userId)
        {
            DB_ParkInfo currentPark = GetParkInUse();

            if (currentPark == null)
            {
                throw new InvalidOperationException("No park currently in use");
            }

            if (string.IsNullOrEmpty(currentPark.DbFileName)
                || string.IsNullOrEmpty(currentPark.DbBasePath))
            {
                throw new InvalidOperationException("Park data badly initialized");
            }

            return NewAsyncDbConnectionFromFile(Path.Combine(currentPark.DbBasePath, "u" + userId, currentPark.DbFileName));
        }

        /// <summary>
        /// Ritorna la connessione in scrittura passando come parametro il parco di riferimento. Se la informazione non esiste solleva un'eccezione
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="parkName"></param>
        /// <returns></returns>
        public SQLiteAsyncConnection NewAsyncDbConnection(int userId, string parkName)
        {
            DB_ParkInfo currentPark = GetParkInfo(parkName);

            if (currentPark == null
                || string.IsNullOrEmpty(currentPark.DbFileName)
                || string.IsNullOrEmpty(currentPark.DbBasePath))
            {
                throw new InvalidOperationException("Park data badly initialized");
            }

            return NewAsyncDbConnectionFromFile(Path.Combine(currentPark.DbBasePath, "u" + userId, currentPark.DbFileName));
        }

        /// <summary>
        /// Same flags as NewDbConnectionFromFile, so both kinds of connection open the file the
        /// same way.
        /// </summary>
        public SQLiteAsyncConnection NewAsyncDbConnectionFromFile(string dbFilePath)
        {
            if (string.IsNullOrEmpty(dbFilePath))
            {
                throw new ArgumentNullException(dbFilePath);
            }

            // Apro la connessione in scrittura
            return new SQLiteAsyncConnection(dbFilePath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache, true);

        }

        //end Park related method

    }
}
