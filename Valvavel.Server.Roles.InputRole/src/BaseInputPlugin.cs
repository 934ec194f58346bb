using Valvavel.Contracts.Server;
using SolreVan.Configuration;
using SolreVan.Contract;
using AldeVel;
using AldeVel.Models;
using QuataVel.Services.Interfaces;
using AldeVel.Models.Events;
using System;
using System.Collections.Generic;
using log4net;

namespace Valvavel.Server.Roles.InputRole
{
    /// <summary>
    /// Base for input plugins: T is the plugin's stored configuration and S the settings type used
    /// only to build the default settings template.
    /// </summary>
    public abstract class BaseInputPlugin<T, S> : IInputPlugin
        where T : InputPluginBaseConfiguration<T>, new()
        where S : AldeVel.Models.Settings.TypedSettings, new()
    {
        private ILog log = LogManager.GetLogger(typeof(BaseInputPlugin<T, S>));

        #region Virtual methods

        public IValvavelPublisherService ValvavelPublisherService { get; set; }

        public virtual void Start(IValvavelPublisherService publisherService)
        {
            log.Info("***********************************************************");
            log.Info("Starting plugin " + GetPluginName());
            log.Info("***********************************************************");
            if (publisherService == null)
            {
                log.Error("PLUGIN START ERROR: publisher service should never be null, " + GetPluginName());
            }
            ValvavelPublisherService = publisherService;
            // A null publisher is still stored above, so only a missing config or an inactive
            // plugin stops Start from reaching its end; derived plugins that override Start should
            // check the same conditions.
            if (pConfig == null)
            {
                log.Error("PLUGIN START ERROR: No config loaded at start plugin, " + GetPluginName());
                return;
            }
            if (!pConfig.IsActive)
            {
                log.Info("Plugin " + GetPluginName() + " is disabled and will not be started.");
                return;
            }

            log.Info("Temp folder: " + TempFolder);
        }

        public string TempFolder
        {
            get
            {
                return ServerConfiguration.Instance.StorageSettings.GetFolder(FOLDERS.Temp).FullName;
            }
        }

        /// <summary>
        /// Always replaces the config with a fresh T and saves it straight away; the passed
        /// configuration is not read.
        /// </summary>
        public void LoadConfig(ServerConfiguration config)
        {
            pConfig = new T();
            pConfig.Save();
        }

        /// <summary>
        /// Null until LoadConfig runs, so IsActive, PluginSettings and GetConfig all depend on
        /// LoadConfig having been called first.
        /// </summary>
        protected T pConfig;

        public virtual void Stop()
        {
        }

        public IInputPluginBaseConfiguration GetConfig()
        {
            return pConfig;
        }

        public bool IsActive
        {
            get { return pConfig.IsActive; }
            set { pConfig.IsActive = value; }
        }

        public AldeVel.Models.Settings.BaseSettings PluginSettings
        {
            get { return pConfig.Settings; }
        }

        /// <summary>
        /// Builds a fresh S with every value at its default, so the returned JSON reflects defaults
        /// and never the plugin's current settings.
        /// </summary>
        public string GetSettingsTemplate()
        {
            var defaultSettings = new S();
            defaultSettings.Settings = new AldeVel.Models.Settings.BaseSettings();
            defaultSettings.SetAllDefault();
            return defaultSettings.Settings.ToJsonString();
        }

        #endregion

        #region Abstract methods

        public abstract IDataSource CreateDataSource(AldeVel.Models.DataSource dataSource);

        public abstract string GetPluginName();

        public abstract InputDataTypes GetDataType();

        #endregion


        #region Synchronization

        /// <summary>
        /// The same queue instance is shared by every plugin and by the role's processor; it is set
        /// by the role before LoadConfig and Start.
        /// </summary>
        protected Queue<Action> SynchronizationDelegatesQueue;

        public void SetSynchronizationQueue(Queue<Action> queue)
        {
            SynchronizationDelegatesQueue = queue;
        }

        /// <summary>
        /// Adds a given action to dispatcher's synchronization queue. Actions added should be able to run asynchronously in regards to the main thread.
        /// Such actions are executed consequently in a separate thread.
        /// Since actions in the queue cannot run in parallel with each other, try to avoid scenarios where one action waits for another (e.g. lock)
        /// because this could lead to a deadlock.
        /// </summary>
        /// <param name="action"></param>
        public void EnqueueSynchronizationWork(Action action)
        {
            // Null actions are dropped here so they never reach the shared queue.
            if (action == null)
            {
                log.Warn("An attempt to enqueue null action detected.");
                return;
            }
            // Queue<T> is not thread-safe and plugins enqueue from their own threads while the
            // processor reads it on another, so both lock the queue.
            lock (SynchronizationDelegatesQueue) SynchronizationDelegatesQueue.Enqueue(action);
        }

        #endregion


        #region Events - Running actions
        /// <summary>
        /// Failures to record a log event are swallowed and only logged locally, so callers never
        /// see an exception from here, including when no publisher service has been set yet.
        /// </summary>
        public void AddLogEvent(string identifier, string message)
        {
            try
            {
                ValvavelPublisherService.AddLogEvent(identifier, message);
            }
            catch (Exception e)
            {
                log.Warn("Failed to record log event.", e);
            }
        }
        #endregion

    }
}
