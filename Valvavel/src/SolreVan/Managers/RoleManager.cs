/*
 * Loads role plugins from the running folder into one list and drives their lifecycle. Init scans
 * DLLs whose names contain "role" and, in each, creates and initializes the first public
 * non-abstract class implementing IRole, remembering input roles. Start launches the roles that
 * are not server roles in parallel, each waiting for the publisher connection. UpdateSettings
 * passes new settings to each role matched by name. Stop stops every role and drops the shared
 * instance, so the next Instance access builds a new, empty manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using SolreVan.Configuration;
using QuataVel.Server;
using System.Threading.Tasks;
using QuataVel.Services.Interfaces;
using AldeVel.Models;
using AldeVel.Models.Settings;

namespace SolreVan.Managers
{
    public class RoleManager
    {
        protected ILog log = LogManager.GetLogger(typeof(Managers.RoleManager));
        /// <summary>
        /// Filled only by Init and iterated by Start, Stop and UpdateSettings; Roles returns this
        /// same list, not a copy.
        /// </summary>
        private readonly List<IRole> _serverRoles = new List<IRole>();
        public IInputRole InputRole;
        public List<IRole> Roles => _serverRoles;
        /// <summary>
        /// Cleared by Stop so roles still waiting in StartRole return without starting.
        /// </summary>
        private bool _running = true;

        private static RoleManager _roleManager;
        /// <summary>
        /// Created on first access and again after Stop resets the field to null, so a stopped
        /// manager is not handed out again.
        /// </summary>
        public static RoleManager Instance
        {
            get
            {
                return _roleManager ?? (_roleManager = new RoleManager());
            }
        }

        /// <summary>
        /// Parallel.ForEach returns only after every StartRole call has returned, so this blocks
        /// for as long as any role waits on the connection.
        /// </summary>
        public void Start(IValvavelPublisherService valvavelPublisherService)
        {
            Parallel.ForEach(
                _serverRoles.Where(a => !(a is IServerRole)),
                serverRole => { StartRole(valvavelPublisherService, serverRole); });
        }

        /// <summary>
        /// When wait is true, as it is from Start, polls IsConnectionReady once a second for up to
        /// 20 days. It returns without starting if Stop clears _running, and starts the role anyway
        /// once the 20 days pass. Exceptions are logged, not rethrown, so one failing role does not
        /// affect the others.
        /// </summary>
        private void StartRole(IValvavelPublisherService valvavelPublisherService, IRole serverRole, bool wait = true)
        {
            try
            {
                if (wait)
                {
                    if (!valvavelPublisherService.IsConnectionReady)
                    {
                        log.Info("Will wait for connection to be ready before starting role: " +
                                 serverRole.GetName());
                    }

                    var timeout = DateTime.Now.AddDays(20);
                    while (timeout > DateTime.Now)
                    {
                        if (valvavelPublisherService.IsConnectionReady)
                        {
                            break;
                        }

                        if (!_running)
                        {
                            return;
                        }

                        Thread.Sleep(1000);
                    }
                }

                log.Info("Starting role: " + serverRole.GetName());
                serverRole.Start(valvavelPublisherService);
            }
            catch (Exception ex)
            {
                log.Error("Failed to start role: " + serverRole.GetName());
                log.Error("Got following exception: " + ex);
            }
        }

        public void Stop()
        {
            _running = false;
            foreach (IRole role in _serverRoles)
            {
                log.Info("Stopping role:" + role.GetName());
                try
                {
                    role.Stop();
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to stop role with exception :" + ex);
                }
            }

            // After this, Instance yields a fresh manager with no roles; the stopped roles and
            // InputRole are no longer reachable through it.
            _roleManager = null;
        }

        /// <summary>
        /// Returns true if any role reported a change. Roles are matched to the model by exact
        /// name; a role without a match is logged and skipped, and with duplicate model names Find
        /// takes the first.
        /// </summary>
        public bool UpdateSettings(BaseSettings serviceSettings, List<ServiceRole> roles)
        {
            var changed = false;

            foreach (var role in _serverRoles)
            {
                var serviceRole = roles.Find(a => a.Name == role.GetName());
                if (serviceRole == null)
                {
                    log.Warn("Could not find role in model with name " + role.GetName());
                    continue;
                }

                if (role.UpdateSettings(serviceSettings, serviceRole))
                {
                    changed = true;
                }
            }

            return changed;
        }

        public void Init()
        {
            var rolesDirectory =
                new DirectoryInfo(ServerConfiguration.Instance.StorageSettings.Running);
            log.Info("Roles directory: " + rolesDirectory.FullName);

            // Only DLLs directly in the running folder are listed, and the filter below keeps
            // those whose lower-cased file name contains "role".
            IEnumerable<FileInfo> files = rolesDirectory.GetFiles("*.dll");
            var roleInterface = typeof(IRole);
            foreach (var fileInfo in files.Where(a => a.Name.ToLower().Contains("role")))
            {
                log.Debug("Load file: " + fileInfo.Name);
                try
                {
                    var found = false;
                    var assembly = Assembly.LoadFile(fileInfo.FullName);
                    log.Debug("Examine assembly " + assembly.FullName);
                    foreach (Type type in assembly.GetTypes())
                    {
                        // Only classes that are neither abstract nor marked not-public are tried,
                        // since Activator has to construct them.
                        if (!type.IsClass || type.IsNotPublic || type.IsAbstract)
                        {
                            continue;
                        }

                        Type[] interfaces = type.GetInterfaces();
                        var roleFound = false;
                        foreach (Type interfaceType in interfaces)
                        {
                            // GetInterfaces lists every interface the type implements, inherited
                            // ones included, so IRole need not be declared directly on the class.
                            if (interfaceType == roleInterface) roleFound = true;
                        }

                        if (!roleFound) continue;
                        log.Debug("Create instance");
                        // Needs a parameterless constructor; if construction or InitRole throws,
                        // the role is not added and the file is logged as failed below.
                        IRole role = (IRole)Activator.CreateInstance(type);
                        var roleName = role.GetName();
                        log.Info("Loaded role with name " + roleName);
                        role.InitRole();
                        log.Info("Initialized role with name " + roleName);
                        _serverRoles.Add(role);
                        // Every loaded input role is kept as InputRole, so the last one loaded is
                        // the one handed to the coordinator.
                        InputRole = role as IInputRole ?? InputRole;
                        found = true;
                        // Only the first matching class in each file is loaded; break skips the
                        // assembly's remaining types.
                        break;
                    }

                    if (!found)
                    {
                        log.Debug("Ignored " + fileInfo.Name + ", no suitable interface.");
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // GetTypes throws this when some types cannot load; every loader message is
                    // joined one per line and the whole file is skipped.
                    var error = "";
                    foreach (var loaderException in ex.LoaderExceptions)
                    {
                        error += loaderException.Message + Environment.NewLine;
                    }

                    log.Error(error);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to load role from " + fileInfo.Name + ": " + ex);
                }
            }

            log.Info(_serverRoles.Count + " roles loaded and started");
        }
    }
}
