using System;

namespace rides.protocol
{
    /// <summary>
    /// Richiusta di login al server.
    /// Serve per avere un apertura di sessione.
    /// Trasporta le necessarie credenziali.
    /// </summary>
    [Serializable]
    public class CmdLogin : CmdBase
    {
        /// <summary>
        /// User name per accedere all'applicazione.
        /// </summary>
        /// 
        public string Username { get; set; }

        /// <summary>
        /// Password utente.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Device id del dispositivo che ha cominciato la sessione.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Indica se il Client é connesso alla rete locale.
        /// </summary>
        public bool IsLocalConnected { get; set; }

        /// <summary>
        /// Richiesta di chiusura forzata dell'altra sessione attiva dell'utente
        /// </summary>
        public bool CloseOtherActiveSession { get; set; }

        /// <summary>
        /// Versione dell'app del client
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// Data corrente dalla parte del client
        /// </summary>
        public DateTime UtcNow { get; set; }

        /// <summary>
        /// Nome del device
        /// </summary>
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Risposta login al server.
    /// Contiene un token per identificare la sessione in corso
    /// per l'utente, il token deve essere utilizzato per ogni
    /// ulteriore comunicazione server client.
    /// </summary>
    [Serializable]
    public class ResLogin : ResBase
    {
        /// <summary>
        /// Token della sessione.
        /// </summary>
        public Guid TokenGuid { get; set; }

        /// <summary>
        /// Id applicazione di GCM in caso sia abilitato
        /// sennò null.
        /// </summary>
        public string GcmApplicationId { get; set; }

        /// <summary>
        /// Indica se è necessario rifare il binding tra
        /// il server acceso da remoto e il device.
        /// </summary>
        public bool GcmRegistrationIdNeeded { get; set; }

        /// <summary>
        /// Id della tabella User in opera, identifica l'user
        /// corrispondente alla sessione appena aperta.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Id della tabela de ServerOpera associato all'utente 
        /// che ha prodotto la sessione con l'attuale immagine.
        /// </summary>
        public int AttachmentId { get; set; }

        /// <summary>
        /// Id del UserProfile a cui fa riferimento l'utente corrente,
        /// serve quando bisogna gestire le visibilità delle attività
        /// 'versus' altri utenti (filtro passivo).
        /// </summary>
        public int UserProfileId { get; set; }

        /// <summary>
        /// Indica se la gestione delle custom steps tramite bottone è stata abilitata
        /// nella configurazione del CW.
        /// </summary>
        public bool CustomStepsEnabled { get; set; }

        /// <summary>
        /// Indica se la gestione delle spare part è stata abilitata
        /// nella configurazione del CW.
        /// </summary>
        public bool SpareParts { get; set; }

        /// <summary>
        /// Abilita la modalità di aggiornamento della schermata
        /// status del device desktop.
        /// </summary>
        public bool DeviceStatus { get; set; }

        /// <summary>
        /// Indica se è stato abilitato su ServerOpera la registrazione
        /// degli utenti tramite LDAP.
        /// </summary>
        public bool Ldap { get; set; }

        /// <summary>
        /// Indica se la durata della licenza sia scaduta
        /// </summary>
        public bool OperaIsExpired { get; set; }

        /// <summary>
        /// Indica se lo spazio di memoria disponibile è sotto al
        /// valore di soglia impostato nella configurazione
        /// </summary>
        public bool DiskSpaceIsRunningOut { get; set; }

        /// <summary>
        /// Secondi di attesa tra un ciclo di polling
        /// </summary>
        public int PlcPollingSeconds { get; set; }

        /// <summary>
        /// Numero massimo di giorni lavorativi a disposizione
        /// dell'utente per completare un'attività
        /// </summary>
        public int MaximumActivityRunningDays { get; set; }

        /// <summary>
        /// Se presente contiene le sessioni attive dell'utente
        /// sugli altri devices (desktop o tablet)
        /// </summary>
        public OtherActiveSession OtherActiveSession { get; set; }

        /// <summary>
        /// Token utilizzato dal ClientWorker per proseguire la comunicazione
        /// con ServerOpera (viene settato direttamente dal EngineInterface e non
        /// viene settato dal ServerOpera).
        /// </summary>
        public SessionToken Token { get; set; }
    }

    /// <summary>
    /// Sessione attiva dell'utente su altro device
    /// </summary>
    [Serializable]
    public class OtherActiveSession
    {
        /// <summary>
        /// Device name liberamente specificato 
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Indica se è la medesima del device corrente
        /// </summary>
        public bool IsSameDevice { get; set; }
    }

    /// <summary>
    /// Login reply used when the user already has another active session. IsSameDevice tells
    /// whether that session was opened from this same device. Sending CmdLogin again with
    /// CloseOtherActiveSession set asks the server to close the other session. A successful login
    /// returns ResLogin instead.
    /// </summary>
    [Serializable]
    public class ResLoginErrOtherSession : ResBase
    {
        /// <summary>
        /// Indica se la sessione aperta era del device stesso
        /// </summary>
        public bool IsSameDevice { get; set; }
    }
}
