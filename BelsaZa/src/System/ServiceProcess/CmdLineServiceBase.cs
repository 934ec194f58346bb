using System.Diagnostics;
using System.Text;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System;
using System.Linq;
using System.ServiceModel.Channels;


namespace System.ServiceProcess
{
    /// <summary>
    /// Objet générique d'hébergement d'un service WCF (ServiceHost) tournant en tant que service windows
    /// </summary>
    /// <typeparam name="T">L'objet WCF à héberger</typeparam>
    /// <remarks>
    /// Cet objet a vocation à être étendu pour tous les cas d'hébergement aux étapes démarrage et arrêt du service 
    /// </remarks>
    /// <code>
    /// ///     ATTENTION : à rajouter dans le ficher de configuration .config de l'executable
    /// <appSettings>
    ///   <!-- valeur par défaut des réitérations automatiques de connexion au serveur -->
    ///   <add key="CmdLineService.retryNumberAuthorized" value="3"/>
    ///   <!-- niveau de log à demander = synchronisé avec le niveau TraceSwitch -->
    ///   <!-- TraceSwitch : 0=Off 1=Error 2=Warning 3=Info 4=Verbose-->
    ///   <add key="CmdLineService.logLevelRequired" value="3"/>
    ///   <!-- Catégorie de logs à demander : vide = toutes catégories = "" -->
    ///   <add key="CmdLineService.traceCategory" value=""/>
    /// </appSettings>
    /// ///     Exemple d'implémentation d'un ServiceHost
    /// [Serializable]
    /// class MyServiceHost : CmdLineService
    /// [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    /// class MyImplementation : IMyInterface
    /// public class MyServiceHost : CmdLineService&lt;MyImplementation&gt;.
    /// //      Inclure remplir les abstract manquant et redéfinir les virtual nécessaires.
    /// </code>
    public abstract class CmdLineService<T> : ServiceBase, ICmdLineStarter where T : new()
    {
        #region valeurs par défaut paramètrables depuis le .Config
        /// <summary>
        /// Settings read from appSettings on construction; a missing, empty or unparsable value
        /// keeps its default.
        /// </summary>
        private class CmdLineServiceParameters
        {
            public const int DEFAULT_RETRYNUMBERAUTHORIZED = 3;
            /// <summary>
            /// 1 is TraceLevel.Error, so only errors are traced unless the config raises the level.
            /// </summary>
            public const int DEFAULT_LOGLEVELREQUIRED = 1;
            public static readonly string DEFAULT_CATEGORY = string.Empty;

            public CmdLineServiceParameters()
            {
                UpdateConf();
            }
            /// <summary>
            /// Met à jour les paramètres de configuration de l'objet chargé
            /// </summary>
            public void UpdateConf()
            {
                retryNumberAuthorized = CmdLineServiceParameters.DEFAULT_RETRYNUMBERAUTHORIZED;
                logLevelRequired = CmdLineServiceParameters.DEFAULT_LOGLEVELREQUIRED;
                // Whatever level the switch configuration gives CmdLineSwitch is overwritten at
                // once with logLevelRequired.
                traceSwitch = new TraceSwitch("CmdLineSwitch", "inner TraceSwitch");
                traceSwitch.Level = (TraceLevel)logLevelRequired;
                traceCategory = CmdLineServiceParameters.DEFAULT_CATEGORY;
                var valeur = string.Empty;
                // Every key is visited; unknown keys are skipped.
                foreach (string clef in System.Configuration.ConfigurationManager.AppSettings)
                {
                    //selectionne la clef voulue
                    switch (clef)
                    {
                        case "CmdLineService.retryNumberAuthorized":
                            valeur = System.Configuration.ConfigurationManager.AppSettings[clef];
                            // An empty value keeps the default of 3 set above.
                            if (string.IsNullOrEmpty(valeur))
                            {
                                continue; //la clef existe mais pas de valeur associée
                            }
                            // TryParse leaves 0 on failure, so the default must be restored. Zero
                            // or negative values parse fine, and then the first fault throws
                            // instead of restarting.
                            if (!int.TryParse(valeur, out retryNumberAuthorized))
                            {
                                retryNumberAuthorized = CmdLineServiceParameters.DEFAULT_RETRYNUMBERAUTHORIZED; //extraction KO -> valeur par défaut
                            }
                            continue;
                        case "CmdLineService.logLevelRequired":
                            valeur = System.Configuration.ConfigurationManager.AppSettings[clef];
                            if (!string.IsNullOrEmpty(valeur))
                            {
                                // Same rule as above; values outside 0 to 4 are rejected by the
                                // TraceSwitch level setter, so construction throws.
                                if (!int.TryParse(valeur, out logLevelRequired))
                                {
                                    logLevelRequired = CmdLineServiceParameters.DEFAULT_LOGLEVELREQUIRED; //extraction KO -> valeur par défaut
                                }
                            }
                            // Applied even for an empty value, so the switch always matches
                            // logLevelRequired.
                            traceSwitch.Level = (TraceLevel)logLevelRequired;
                            continue;
                        case "CmdLineService.traceCategory":
                            valeur = System.Configuration.ConfigurationManager.AppSettings[clef];
                            // An empty category leaves trace lines untagged, see TraceInfo.
                            if (!string.IsNullOrEmpty(valeur))
                            {
                                traceCategory = valeur;
                            }
                            continue;
                        default: continue;
                    }
                }
            }

            #region Propriétés
            public int RetryNumberAuthorized { get { return retryNumberAuthorized; } set { retryNumberAuthorized = value; } }
            public int LogLevelRequired { get { return logLevelRequired; } set { logLevelRequired = value; } }
            public TraceSwitch TraceSwitch { get { return traceSwitch; } set { traceSwitch = value; } }
            public string TraceCategory { get { return traceCategory; } set { traceCategory = value; } }
            #endregion

            #region Attributs
            private int retryNumberAuthorized;
            private int logLevelRequired;
            private TraceSwitch traceSwitch;
            private string traceCategory;
            #endregion
        }
        #endregion
        #region Paramètres membres
        /// <summary>
        /// Read once per instance; later config changes are ignored unless UpdateConf runs again.
        /// </summary>
        private readonly CmdLineServiceParameters myParameters = new CmdLineServiceParameters();
        /// <summary>
        /// Day of the last counter reset, in local time; restarts are counted per calendar day.
        /// </summary>
        private DateTime dtLastRetry = DateTime.Now.Date;
        #endregion //Paramètres membres

        #region propriétés
        public abstract string ServiceName { get; }

        /// <summary>
        /// One static instance per closed generic type, shared by every service with that T and
        /// created when the type is initialised, so an exception from T's constructor makes the
        /// type unusable.
        /// </summary>
        private static readonly T m_refObject = new T(); //Référence/handle de notre objet de génie.
        /// <summary>
        /// Acces public statique à l'objet principal de génie codé dans le code utilisateur
        /// </summary>
        public static T RefObject { get { return m_refObject; } }

        /// <summary>
        /// Nom de notre service
        /// </summary>
        string logName = "BelsaZa 10";

        /// <summary>
        /// Set by CmdStart; stays false when the service control manager starts the service.
        /// </summary>
        public bool IsConsoleMode;

        /// <summary>
        /// Restarts done since dtLastRetry, compared with RetryNumberAuthorized.
        /// </summary>
        int nbRestartRequested;

        public ServiceHost MyServiceHost { get; set; }
        #endregion

        #region fonctions
        /// <summary>
        /// Does nothing here, so ReStartHosting only stops the host unless a derived class
        /// overrides this.
        /// </summary>
        public virtual void StartHosting()
        {
        }

        private void LogConfigurationFile()
        {
        }

        private void LoadServerConfiguration()
        {
        }

        /// <summary>
        /// Destructeur interne afin de fermer la connexion serveur au propre
        /// </summary>
        public virtual void StopHosting()
        {
            TraceInfo(TraceLevel.Verbose, "StopHosting");
            if (MyServiceHost != null)
            {
                // Close on a faulted WCF host throws, so a faulted host is aborted instead.
                if (MyServiceHost.State != CommunicationState.Closed)
                {
                    if (MyServiceHost.State == CommunicationState.Faulted)
                    {
                        MyServiceHost.Abort();
                    }
                    else
                    {
                        MyServiceHost.Close();
                    }
                }
                // Cleared so that a second StopHosting call does nothing.
                MyServiceHost = null;
            }
        }

        /// <summary>
        /// En cas de perte de connexion suite à une interruption forcée, permet de refaire la connexion via cette méthode
        /// </summary>
        public virtual void ReStartHosting()
        {
            TraceInfo(TraceLevel.Verbose, "ReStartHosting");
            // The old host is always closed or aborted before StartHosting runs.
            StopHosting();
            StartHosting();
        }

        /// <summary>
        /// Evennement : passage en état INVALIDE d'un objet WCF (implémenté IClientChannel) 
        /// </summary>
        /// <param name="sender">l'objet ayant déclanché l'évennement</param>
        /// <param name="e">les paramètres liées à l'évennement</param>
        /// <remarks>
        /// Suite au passage en INVALIDE, le déclanchement d'une nouvelle tentative de restauration de la connexion serveur
        /// </remarks>
        /// <see cref="CommunicationState.Faulted"/>
        void m_myServiceHost_Faulted(object sender, EventArgs e)
        {
            // A Warning also writes an entry to the Windows event log.
            TraceInfo(TraceLevel.Warning, string.Format("Object {0} enterred in Faulted status\r\nerrInfo : {1}", RefObject, e));
            // Throws CmdLineException once the daily restart limit is reached.
            TryAutoRestart();
        }

        #region Gestion des traces/logs
        /// <summary>
        /// Méthode de log adaptative pour la gestion complexe des log/trace
        /// </summary>
        /// <param name="lvlTrace">TUn niveau LogLevel TraceSwitch</param>
        /// <param name="raisonDuBug">String du message d'entrée associé</param>
        public virtual void TraceInfo(TraceLevel lvlTrace, string raisonDuBug)
        {
            var sb = new StringBuilder("CmdLineService : ");
            // Only Error and Warning also reach the event log; Off gets no prefix.
            switch (lvlTrace)
            {
                case TraceLevel.Error:
                    sb.Append("Error : ");
                    EventLogError("Error:" + raisonDuBug);
                    break;
                case TraceLevel.Info:
                    sb.Append("Information : ");
                    break;
                case TraceLevel.Verbose:
                    sb.Append("Note : ");
                    break;
                case TraceLevel.Warning:
                    sb.Append("Warning : ");
                    EventLogWarning("Warning:" + raisonDuBug);
                    break;
            }
            sb.Append(raisonDuBug);
            // Written only when the switch is on and the message level is at or below it. For
            // example, level 3 (Info) passes Error, Warning and Info but drops Verbose.
            if ((myParameters.TraceSwitch.Level > TraceLevel.Off) && (myParameters.TraceSwitch.Level >= lvlTrace))
            {
                // An empty category writes the line untagged; otherwise it is written with that
                // category.
                if (string.IsNullOrEmpty(myParameters.TraceCategory))
                {
                    Trace.WriteLine(sb);
                }
                else
                {
                    Trace.WriteLine(sb, myParameters.TraceCategory);
                }
            }
        }
        /// <summary>
        /// Must never throw, because it runs inside tracing, including while a fault is being
        /// handled.
        /// </summary>
        private void EventLogError(string message)
        {
            try
            {
                // Checking for or creating a source can need administrative rights; any failure is
                // swallowed and WriteEntry is still attempted.
                if (!EventLog.SourceExists(logName))
                {
                    try
                    {
                        EventLog.CreateEventSource(logName, "Application");
                    }
                    catch { }
                }

                // Event id 10 marks errors, 11 marks warnings.
                EventLog.WriteEntry(logName, message, EventLogEntryType.Error, 10);
            }
            catch { /* MUST be not blocking !!! */ }
        }
        private void EventLogWarning(string message)
        {
            try
            {
                if (!EventLog.SourceExists(logName))
                {
                    try
                    {
                        EventLog.CreateEventSource(logName, "Application");
                    }
                    catch { }
                }
                EventLog.WriteEntry(logName, message, EventLogEntryType.Warning, 11);
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Reconnexion automatique au serveur en envoyant sur le client des erreurs WCF de type 'fault'
        /// </summary>
        /// <remarks>
        /// Mettre par exemple dans le app.config du programme appelant :
        /// dans fault level : 
        /// <code>&lt;appSettings&gt;
        ///	&lt;!-- valeur par défaut des réitérations automatiques de connexion au serveur --&gt;
        ///	&lt;add key=&quot;CmdLineService.retryNumberAuthorized&quot; value=&quot;3&quot;/&gt;
        ///  &lt;add key=&quot;CmdLineService.logLevelRequired&quot; value=&quot;3&quot;/&gt;
        /// &lt;/appSettings&gt;
        /// </code></remarks>
        private void TryAutoRestart()
        {
            // The counter resets at the first fault of a new day. With the default of 3, a fourth
            // fault on one day throws, and the first fault on the next day restarts again as #1.
            if (dtLastRetry < DateTime.Now.Date) //RAZ de la date de dernier retry si on est dans le futur
            {
                lock (this)
                {
                    dtLastRetry = DateTime.Now.Date;
                    nbRestartRequested = 0;
                }
            }
            if (nbRestartRequested < myParameters.RetryNumberAuthorized)
            {
                ++nbRestartRequested;
                TraceInfo(TraceLevel.Info, string.Format("restarting WCF service #{0}", nbRestartRequested));
                ReStartHosting();
            }
            else
            {
                // Logs an Error to the trace and the event log, then throws out of the Faulted
                // handler.
                TraceInfo(TraceLevel.Error, "Max threshold of restarts overcome :\r\nTo change it, please modify the 'CmdLineService.retryNumberAuthorized' key in your configuration file"); throw (new CmdLineException("Cannot reconnect the server, check log for mode details"));
            }
        }
        #endregion Fonction propres

        public void CmdStart(string[] args)
        {
            // Set before OnStart so the derived OnStart can keep console output.
            IsConsoleMode = true;
            TraceInfo(TraceLevel.Info, "Starting the service...");
            // OnStart is protected; this is the path used without the service control manager.
            OnStart(args);
        }

        public void CmdStop()
        {
            TraceInfo(TraceLevel.Info, "Ending the service...");
            // ProgHelper calls this after Escape is pressed.
            OnStop();
        }
    }

    /// <summary>
    /// Common exception class for CmdLineService
    /// </summary>
    public class CmdLineException : Exception
    {
        #region Construction d'exception spécifiques

        public CmdLineException() { }
        public CmdLineException(string message) : base(message) { }
        public CmdLineException(string message, Exception inner) : base(message, inner) { }

        #region Implémentation standard de l'objet Exception

        /// <summary>
        /// Deserialization constructor so the exception can be serialized.
        /// </summary>
        protected CmdLineException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
        #endregion
    }
}
