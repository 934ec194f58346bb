using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using AldeVel.Models;
using AldeVel.Models.Settings;
using Valvavel.Contracts.Server;
using Valvavel.Server.Configuration;

namespace Valvavel.Server.CoreRole.Contract
{
    /// <summary>
    /// Contract loaded by the server for each input plugin. LoadConfig receives the shared
    /// ServerConfiguration, and Start gets the server connections to use.
    /// </summary>
    public interface IInputPlugin
    {
        /// <summary>
        /// Create a new data source for the plugin type
        /// </summary>
        /// <param name="dataSource">DataSource defines the URL and possible user credentials.</param>
        IDataSource CreateDataSource(DataSource dataSource);

        /// <summary>
        /// A link to run everything thread safe.
        /// </summary>
        void SetSynchronizationQueue(Queue<Action> queue);

        /// <summary>
        /// Add work to be run thread safe.
        /// </summary>
        void EnqueueSynchronizationWork(Action action);
        
        /// <summary>
        /// Name of the plugin
        /// </summary>
        string GetPluginName();

        /// <summary>
        /// A specific temp folder to use for the plugin.
        /// </summary>
        string TempFolder { get; }

        /// <summary>
        /// Link to the server config
        /// </summary>
        void LoadConfig(ServerConfiguration config);

        /// <summary>
        /// Start the plugin.
        /// </summary>
        void Start(List<IServerConnection> serverConnections);

        /// <summary>
        /// Stop the plugin
        /// </summary>
        void Stop();

        /// <summary>
        /// Get a complete plugin configuration that inherit from IPluginBaseConfiguration
        /// </summary>
        IPluginBaseConfiguration GetConfig();

        /// <summary>
        /// All active server connections for the plugin
        /// </summary>
        List<IServerConnection> ServerConnections { get; }

        /// <summary>
        /// Is the plugin running?
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Get settings for the plugin, specific for the plugin.
        /// </summary>
        BaseSettings PluginSettings { get; }

        /// <summary>
        /// GetSettingsTemplate
        /// </summary>
        string GetSettingsTemplate();

        /// <summary>
        /// Get plugin type
        /// </summary>
        InputDataTypes GetDataType();
    }
}
