/*
 * Declares the contract an input plugin offers. It turns a DataSource into an IDataSource and
 * accepts a queue of synchronization actions along with a way to enqueue work. It loads its
 * settings from ServerConfiguration, starts with a publisher service and stops again. It also
 * reports its name, temp folder, config, active state, settings, template, data type and log
 * events.
 */
using System;
using System.Collections.Generic;

using Valvavel.Contracts.Server;
using SolreVan.Configuration;
using QuataVel.Services.Interfaces;
using AldeVel.Models;
using AldeVel.Models.Settings;

namespace SolreVan.Contract
{
    public interface IInputPlugin
    {
        IDataSource CreateDataSource(DataSource dataSource);
        void SetSynchronizationQueue(Queue<Action> queue);
        void EnqueueSynchronizationWork(Action action);
        string GetPluginName();
        string TempFolder { get; }
        void LoadConfig(ServerConfiguration config);
        void Stop();
        void Start(IValvavelPublisherService publisherService);
        IInputPluginBaseConfiguration GetConfig();
        IValvavelPublisherService ValvavelPublisherService { get; }
        bool IsActive { get; }
        BaseSettings PluginSettings { get;  }
        string GetSettingsTemplate();
        InputDataTypes GetDataType();
        void AddLogEvent(string identifier, string message);
    }
}
