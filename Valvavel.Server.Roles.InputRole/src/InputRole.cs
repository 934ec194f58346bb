/*
 * Hosts the input plugins and the data sources they create for one or more publisher connections.
 * Start loads plugin classes from DLLs in the plugin folder, hands each one the shared
 * synchronization queue, starts the queue processor on a pool thread and then starts the plugins
 * in parallel. UpdateDataSourcesList later fetches the server's data source list and reconciles it
 * with the controllers kept per connection identifier. It creates new sources through the plugin
 * whose name matches the model's Module. Incoming data source events are routed to the matching
 * controller, and DataSourcesListLock guards the per-connection lists between these paths.
 */
using log4net;
using Valvavel.Contracts.Server;
using SolreVan.Configuration;
using SolreVan.Contract;
using AldeVel;
using AldeVel.Models.Base;
using AldeVel.Models.Settings;
using QuataVel.Services.Interfaces;
using AldeVel.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using AldeVel.Models.Events;

// We suppress waiting warning because on errors this tasks are not awaited. 
// Anyway, the time to complete only depends on the sleep time. 
#pragma warning disable 4014
#pragma warning disable 1998

namespace Valvavel.Server.Roles.InputRole
{
    public class InputRole : BaseRole<InputRoleSettings>, QuataVel.Server.IInputRole
    {
        private ILog log = LogManager.GetLogger(typeof(InputRole));
        /// <summary>
        /// Keyed by the publisher service's Identifier; each list holds the controllers created for
        /// that connection. Start adds the key, and UpdateDataSourcesList and HandleEvent index it
        /// directly, so they throw KeyNotFoundException for an identifier Start never saw.
        /// </summary>
        private Dictionary<string, List<DataSourceController>> _dataSources = new Dictionary<string, List<DataSourceController>>();


        public Dictionary<string, List<DataSourceController>> DataSources
        {
            get { return _dataSources; }
        }

        /// <summary>
        /// Filled once in Start, in the order the files and types are found; the name lookups below
        /// take the first plugin that matches, so a later plugin with the same name is never
        /// chosen.
        /// </summary>
        List<IInputPlugin> inputPlugins = new List<IInputPlugin>();

        /// <summary>
        /// Guards the lists in DataSources: UpdateDataSourcesList changes them under the write lock
        /// while HandleEvent reads them under the read lock.
        /// </summary>
        public ReaderWriterLockSlim DataSourcesListLock = new ReaderWriterLockSlim();


        /// <summary>
        /// Cleared by Stop; StartPlugin checks it before each attempt, so pending start retries
        /// end, though a 30-second sleep already under way still runs out.
        /// </summary>
        private bool run = true;

        #region Abstract / virtual methods

        public override string GetName()
        {
            return "Input";
        }


        public override void Start(IValvavelPublisherService valvavelPublisherService)
        {
            log.Info("***********************************************************");
            log.Info("Starting role " + GetName());
            log.Info("***********************************************************");
            // The connection's empty list is registered before the IsActive check, so later
            // lookups by this identifier find a key even for a disabled role; calling Start twice
            // with one identifier throws, as Dictionary.Add rejects a duplicate key.
            _dataSources.Add(valvavelPublisherService.Identifier, new List<DataSourceController>());
            if (!IsActive)
            {
                log.Info("Role " + GetName() + " is disabled and will not be started.");
                return;
            }

            _valvavelPublisherService = valvavelPublisherService;

            if (!valvavelPublisherService.IsConnectionReady)
                log.Warn("Input role starting before connection is ready!");


            ConnectToEventsHub();

            var pluginDir = new DirectoryInfo(ServerConfiguration.Instance.StorageSettings.Plugins);
            log.Info("Plugin directory: " + pluginDir.FullName);


            FileInfo[] dllFiles = pluginDir.GetFiles("*.dll");
            var pluginInterface = typeof(IInputPlugin);

            // Created before any plugin loads so that every plugin and the processor built below
            // share this one queue instance.
            _synchronizationDelegatesQueue = new Queue<Action>();
            // Lets first iterate only through plugin dll's (assuming they have 'plugin' on the name)
            foreach (var file in dllFiles.Where(a => a.Name.ToLower().Contains("plugin")))
            {
                log.Debug("Load file: " + file.Name);
                try
                {
                    bool pluginFound = false;
                    // Only files whose lower-cased name contains "plugin" reach here; an exception
                    // from loading, type inspection or plugin setup skips the rest of that file,
                    // while plugins already added from it stay loaded.
                    Assembly assembly = Assembly.LoadFile(file.FullName);
                    log.Debug("Examine.");
                    foreach (Type type in assembly.GetTypes())
                    {
                        // Only public, concrete classes are candidates; GetInterfaces also lists
                        // interfaces gained through a base class, so a class deriving from a type
                        // that implements IInputPlugin qualifies.
                        if (type.IsClass && !type.IsNotPublic && !type.IsAbstract)
                        {
                            var implementedInterfaces = type.GetInterfaces();
                            bool found = false;
                            foreach (var interfaceType in implementedInterfaces)
                            {
                                if (interfaceType == pluginInterface)
                                {
                                    found = true;
                                }
                            }

                            if (found)
                            {
                                log.Debug("Create instance");
                                // Activator.CreateInstance needs a public parameterless
                                // constructor; without one it throws and the outer catch drops the
                                // rest of this file. Each plugin gets the shared queue and its
                                // configuration before it is listed.
                                IInputPlugin plugin = (IInputPlugin)Activator.CreateInstance(type);
                                var pluginName = plugin.GetPluginName();
                                plugin.SetSynchronizationQueue(_synchronizationDelegatesQueue);
                                log.Info("Loaded input plugin " + pluginName);
                                plugin.LoadConfig(ServerConfiguration.Instance);
                                inputPlugins.Add(plugin);
                                pluginFound = true;
                            }
                        }
                    }
                    if (!pluginFound)
                    {
                        log.Debug("Ignored " + file.Name + ", no suitable interface.");
                    }
                }
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    // GetTypes throws this when some of the assembly's types cannot load; the
                    // loader messages are joined one per line into a single error entry.
                    var error = "";
                    foreach (var loaderException in ex.LoaderExceptions)
                    {
                        error += loaderException.Message + Environment.NewLine;
                    }
                    log.Error(error);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to load input plugins from " + file.Name + ": " + ex);
                }
            }

            log.Info(inputPlugins.Count + " input plugins loaded");

            // The processor's Start loops until Stop, so it runs on a pool thread rather than
            // here; the task is not awaited.
            _synchronizationQueueProcessor = new SynchronizationQueueProcessor(_synchronizationDelegatesQueue);
            Task.Run(() =>
            {
                _synchronizationQueueProcessor.Start();
			});
            // Parallel.ForEach blocks until every plugin has started or used up its retries, so
            // with a failing plugin Start can take minutes to return.
            Parallel.ForEach(inputPlugins, plugin =>
		    {
			    StartPlugin(valvavelPublisherService, plugin);
		    });
	    }
        
        private void StartPlugin(IValvavelPublisherService valvavelPublisherService, IInputPlugin plugin)
        {
            // Up to five attempts. After each failure, the last one included, the loop sleeps 30
            // seconds, so a plugin that always throws holds this thread for 5 × 30 = 150 seconds.
            var count = 5;
            while (count > 0 && run)
            {
                try
                {
                    log.Info("Starting input plugin: " + plugin.GetPluginName());
                    plugin.Start(valvavelPublisherService);
                    break;
                }
                catch (Exception e)
                {
                    log.Error("Failed to start input plugin: " + plugin.GetPluginName());
                    log.Error("Got following exception: " + e);
                }
                count--;
                log.Debug("Will retry to start input plugin " + plugin.GetPluginName() + " in 30 seconds...");
                Thread.Sleep(30 * 1000);
            }
        }

        public override void Stop()
        {
            run = false;

            // ToList copies the lists first. Stop(list) also stops every plugin, so with several
            // connections each plugin's Stop runs once per connection.
            DataSources.Values.ToList().ForEach(a => Stop(a));
            // Null when Start returned early for a disabled role. Clearing the flag only ends the
            // processor loop after its current wait or action.
            _synchronizationQueueProcessor?.Stop();
        }

        private void Stop(List<DataSourceController> dataSources)
        {
            log.Info("Stop all data sources");
            foreach (var controller in dataSources)
            {
                log.Info("Stop data source " + controller.Identifier);
                try
                {
                    controller.Stop();
                }
                catch (Exception e)
                {
                    log.Warn("Failed to stop data source " + controller.Identifier + " with exception: " + e);
                }
            }
            log.Info("All data sources have stopped. ");
            foreach (var plugin in inputPlugins)
            {
                log.Info("Stopping input plugin:" + plugin.GetPluginName());
                try
                {
                    plugin.Stop();
                }
                catch (Exception e)
                {
                    log.Warn("Failed to stop input plugin with exception :" + e);
                }
            }
        }

        /// <summary>
        /// Reconciles this connection's controllers with the server's list. Unknown models become
        /// new sources that are started and connected, missing ones are stopped and disconnected,
        /// and the rest are updated. The list changes happen under the write lock, and starting and
        /// stopping run after the lock is released.
        /// </summary>
        public void UpdateDataSourcesList(IValvavelPublisherService publisherService, string identifier)
        {
            log.Debug("###############################################################");
            log.Debug($"## UpdateDataSources");
            
            // AsyncContext.Run blocks this thread until the asynchronous fetch completes; the
            // result must not be null, as its Count is read next.
            var dataSourceModels = AsyncContext.Run(()=>publisherService.GetServiceDataSources(identifier));

            log.Info($"## Got {dataSourceModels.Count} data sources from server when updating data sources list");

            try
            {
                var newSources = new List<DataSourceController>();
                var deletedSources = new List<DataSourceController>();

                // Waits up to DefaultLockTimeout milliseconds; on timeout both work lists stay
                // empty, so this call changes nothing.
                if (DataSourcesListLock.TryEnterWriteLock(DefaultLockTimeout))
                {
                    try
                    {
                        foreach (var dataSourceModel in dataSourceModels)
                        {
                            // A model whose identifier already has a controller is not created
                            // again. This includes a duplicate model earlier in this same list
                            // whose creation succeeded.
                            var existingDataSource = DataSources[publisherService.Identifier].FirstOrDefault(a=>a.Identifier == dataSourceModel.Identifier);
                            if (existingDataSource == null)
                            {
                                try
                                {
                                    var source = CreateNewDataSource(dataSourceModel);
                                    if (source != null)
                                    {
                                        source.ConnectionIdentifier = publisherService.Identifier;
                                        var controller = new DataSourceController(source);
                                        DataSources[publisherService.Identifier].Add(controller);
                                        newSources.Add(controller);
                                    }
                                    else
                                    {
                                        log.Warn("Failed to add datasource:" + dataSourceModel.Identifier);
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (dataSourceModel != null)
                                    {
                                        log.Warn("Failed to add a new datasource with identifier " + dataSourceModel.Identifier + " and name " + ((Resource)dataSourceModel).Name + " with exception: " + e);
                                    }
                                    else
                                    {
                                        log.Error("dataSource should never be null in UpdateDataSourceList");
                                    }
                                }
                            }
                        }

                        // Walk existing datasources and stop those that are not anymore existing
                        for (int i = DataSources[publisherService.Identifier].Count - 1; i >= 0; i--)
                        {
                            // The loop runs backwards so RemoveAt does not shift the indices still
                            // to visit. Example: the list is [B, C, A] after A was added, and the
                            // server models are {A, B}. At i=2 A is kept and updated, at i=1 C is
                            // removed, and at i=0 B is updated, leaving [B, A]. Controllers
                            // created above are therefore updated before they are started.
                            var controller = DataSources[publisherService.Identifier][i];
                            if (!dataSourceModels.Any(a => a.Identifier == controller.Identifier))
                            {
                                deletedSources.Add(controller);
                                // This datasource is deleted
                                DataSources[publisherService.Identifier].RemoveAt(i);
                                continue;
                            }
                            else
                            {
                                controller.Update();
                            }
                        }
                    }
                    finally
                    {
                        DataSourcesListLock.ExitWriteLock();
                    }
                }
                else
                {
                    log.Warn("Failed to get write lock for datasource list");
                }
                // Handle new datasourcers outside of the lock as it might take some time
                foreach (var ds in newSources)
                {
                    try
                    {
                        // Start comes before ConnectDataSource so the server is only connected to
                        // a running source; if either throws, the source leaves the list, so the
                        // next update creates and starts it again.
                        ds.Start();
                        publisherService.ConnectDataSource(ds.Identifier);
                        log.Info("## Added new datasource:" + ds.Identifier);
                    }
                    catch (Exception e)
                    {
                        log.Error("Failed to start datasource with exception: " + e);
                        // Entered without a timeout, so a failed start waits for the lock however
                        // long it takes; the failed controller is then removed and stopped.
                        DataSourcesListLock.EnterWriteLock();
                        DataSources[publisherService.Identifier].Remove(ds);
                        DataSourcesListLock.ExitWriteLock();
                        ds.Stop();
                    }
                }
                
                // Handle deleted external datasources
                foreach (var ds in deletedSources)
                {
                    try
                    {
                        log.Info($"## DataSource will be removed from Valvavel Sync: {ds.Identifier}");
                        // Stops the source first and then disconnects it from the server; the source
                        // has already been removed from the list under the lock.
                        ds.Stop();
                        publisherService.DisconnectDataSource(ds.Identifier);
                        log.Info($"## DataSource removed successfully");
                    }
                    catch (Exception e)
                    {
                        log.Warn($"Failed to remove datasource with exception: {e}");
                    }
                }
            }
            catch (System.ApplicationException e)
            {
                log.Warn("Timeout while trying to acquire writer lock");
                log.Debug(e);
            }
            log.Debug("###############################################################");
        }

        internal IDataSource CreateNewDataSource(AldeVel.Models.DataSource dataSource)
        {
            // Matches the model's Module against plugin names ignoring case and takes the first
            // match; a null Module throws here, and the caller's catch logs it. After a warning it
            // returns null when no plugin matches or the match is disabled. The plugin's own
            // result is passed through unchecked, and the caller treats a null result the same
            // way.
            var plugin = inputPlugins.Find(a => a.GetPluginName().ToLower() == dataSource.Module.ToLower());
            if (plugin != null)
            {
                if (plugin.GetConfig().IsActive)
                {
                    return plugin.CreateDataSource(dataSource);
                }
                else
                {
                    log.Warn("Got datasource " + dataSource.Name + " that is using a disabled plugin: " + plugin.GetPluginName());
                    return null;
                }

            }
            else
            {
                log.Warn("No suitiable plugin loaded for the new datasource (searched for module " + dataSource.Module + ")");
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Milliseconds, so 10 seconds; being public and static, it applies to every InputRole
        /// instance.
        /// </summary>
        public static int DefaultLockTimeout = 10000;

        public List<ServicePlugin> GetPluginsAsModel()
        {
            List<ServicePlugin> ret = new List<ServicePlugin>();

            // One model per loaded plugin in load order, passing 0 and the plugin name twice, plus
            // each plugin's active flag, current settings, default-settings template and data
            // type.
            ret.AddRange(inputPlugins.Select(a => new ServicePlugin(0, a.GetPluginName(), a.GetPluginName(), a.IsActive, AldeVel.Models.ServicePluginType.Input, a.PluginSettings, a.GetSettingsTemplate(), a.GetDataType())));

            return ret;
        }

        

        public override ServerRoleType RoleType
        {
            get { return ServerRoleType.Input; }
        }

        public bool UpdatePluginsSettings(BaseSettings serviceSettings, List<ServicePlugin> plugins)
        {
            var success = true;
            foreach (var plugin in plugins)
            {
                // Matches ModuleName against plugin names exactly, unlike the case-insensitive
                // lookup in CreateNewDataSource. Entries that match no loaded plugin are skipped,
                // and the method returns true in every case.
                var installedPlugin = inputPlugins.FirstOrDefault(a => a.GetPluginName() == plugin.ModuleName);
                if (installedPlugin != null)
                {
                    foreach (var setting in plugin.Settings.GetValues())
                    {
                        installedPlugin.PluginSettings.SetValue(setting);
                    }
                    installedPlugin.GetConfig().Save();
                }
            }
            return success;
        }

        #region Internal service observing methods

        private IValvavelPublisherService _valvavelPublisherService;
        private Queue<Action> _synchronizationDelegatesQueue;
        private SynchronizationQueueProcessor _synchronizationQueueProcessor;

        private void ConnectToEventsHub()
        {
            // The callback reads _valvavelPublisherService when an event arrives, so it uses
            // whichever service the field holds at that moment.
            _valvavelPublisherService.OnDataSourceEvent((e) =>
            {
                HandleEvent(_valvavelPublisherService, e);
            });
        }

        private void HandleEvent(IValvavelPublisherService publisherService, DataSourceEvent dataSourceEvent)
        {
            // Reads the list under DataSourcesListLock, as UpdateDataSourcesList may change it.
            DataSourceController dataSource;
            DataSourcesListLock.EnterReadLock();
            try
            {
                dataSource = DataSources[publisherService.Identifier].FirstOrDefault(a => a.Identifier == dataSourceEvent.Identifier);
            }
            finally
            {
                DataSourcesListLock.ExitReadLock();
            }
            // The event is delivered after the read lock is released, so a slow AddNewEvent does
            // not block UpdateDataSourcesList; an event for an unknown identifier is logged and
            // dropped.
            if (dataSource != null)
            {
                dataSource.dataSource.AddNewEvent(dataSourceEvent);
            }
            else
            {
                log.Warn("Got datasource event for a datasource that was not registered");
            }
        }


        #endregion
    }
}
