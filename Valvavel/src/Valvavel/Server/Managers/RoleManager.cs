/*
 * Finds role plugins in DLLs in the configured running folder, creates them, and keeps them in a
 * list and in four typed slots chosen by each role's reported name. Init must run before Start.
 * Start starts the core role first without waiting, then starts the remaining roles in parallel,
 * each waiting until some server connection is ready. Stop signals those waits to end, stops every
 * role, and drops the singleton so the next Instance starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Valvavel.Contracts.Server;
using Valvavel.Server.Configuration;
using System.Threading;
using AldeVel.Models;

namespace Valvavel.Server.Managers
{
    public class RoleManager
    {
        /// <summary>
        /// Filled by Init from role names. A slot stays null when no loaded role reports the
        /// matching name.
        /// </summary>
        public IServerRole CoreRole;
        public IInputRole InputRole;
        public IOutputRole OutputRole;
        public IConversionRole ConversionRole;

        public List<IRole> Roles { get { return serverRoles; } }

        private static RoleManager _roleManager;
        /// <summary>
        /// Created lazily without a lock. Stop sets it back to null, so a later access builds a new
        /// manager with no roles.
        /// </summary>
        public static RoleManager Instance
        {
            get
            {
                if (_roleManager == null)
                {
                    _roleManager = new RoleManager();
                }
                return _roleManager;
            }
        }

     

        protected log4net.ILog log = log4net.LogManager.GetLogger(typeof(RoleManager));

        private List<IRole> serverRoles=new List<IRole>();

        /// <summary>
        /// The core role starts synchronously without waiting for a connection. Roles implementing
        /// IServerRole are left out of the parallel pass, so the core role is not started twice.
        /// The call returns after every parallel start has finished.
        /// </summary>
        public void Start(List<IServerConnection> serverConnections)
        {
            if (CoreRole != null)
            {
                StartRole(serverConnections, CoreRole, false);
            }

            Parallel.ForEach(serverRoles.Where(a => !( a is IServerRole)), serverRole =>
            {
                StartRole(serverConnections, serverRole);
            });

        }

        /// <summary>
        /// Stop clears this so that roles still waiting for a connection return without starting.
        /// </summary>
        private bool _running = true;
        /// <summary>
        /// With wait set, the method polls once per second until any connection is ready. If the
        /// 20-day limit passes, the role starts anyway. A start failure is logged and not rethrown,
        /// so the other roles still start.
        /// </summary>
        private void StartRole(List<IServerConnection> serverConnections, IRole serverRole,bool wait=true)
        {
            try
            {

               
                if (wait)
                {
                    if(!serverConnections.Any(a=>a.IsConnectionReady))
                    {
                        log.Info("Will wait for connection to be ready before starting role: " + serverRole.GetName());
                    }
                    DateTime waitTo = DateTime.Now.AddDays(20);
                 
                    while(waitTo>DateTime.Now)
                    {
                        if(serverConnections.Any(a => a.IsConnectionReady))
                        {
                            break;
                        }
                        if(!_running)
                        {
                            return;
                        }
                        Thread.Sleep(1000);                        
                    }
                }              
                
                log.Info("Starting role: " + serverRole.GetName());
                serverRole.Start(serverConnections);
            }
            catch (System.Exception ex)
            {
                log.Error("Failed to start role: " + serverRole.GetName());
                log.Error("Got following exception: " + ex);
            }
        }

        public void Stop()
        {
            _running = false;
            foreach (var pr in serverRoles)
            {
                log.Info("Stopping role:" + pr.GetName());
                try
                {
                    pr.Stop();
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to stop role with exception :" + ex);
                }
                    
            }
            _roleManager = null;
        }

        /// <summary>
        /// Each loaded role is matched to the model by name, and roles with no match are skipped
        /// with a warning. Returns true if at least one role reports a change.
        /// </summary>
        public bool UpdateSettings(AldeVel.Models.Settings.BaseSettings serviceSettings, List<AldeVel.Models.ServiceRole> roles)
        {
            bool result = false;
            foreach (var role in serverRoles)
            {
                ServiceRole roleToUpdate = roles.Find(a => a.Name == role.GetName());
                if (roleToUpdate == null)
                {
                    log.Warn("Could not find role in model with name " + role.GetName());
                    continue;
                }
                if (role.UpdateSettings(serviceSettings, roleToUpdate))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Looks at DLLs whose lower-cased name contains "role", such as "InputRole.dll". In each
        /// one it takes only the first public, non-abstract class whose interfaces include IRole.
        /// That class is created with its parameterless constructor, and InitRole is called on it
        /// before it is added to the list.
        /// </summary>
        public void Init()
        {
            var directory = new DirectoryInfo(ServerConfiguration.Instance.StorageSettings.Running);

            log.Info("Roles directory: " + directory.FullName); 

            FileInfo[] dlls = directory.GetFiles("*.dll");
           
            Type objType = typeof(IRole);

            // A DLL that fails to load is logged and skipped, and loading moves on to the next
            // file.
            foreach (FileInfo fileInfo in dlls.Where(a => a.Name.ToLower().Contains("role")))
            {
                log.Debug("Load file: " + fileInfo.Name);

                try
                {
                    //examine the library 
                    bool created = false;
                    // Assembly.LoadFile loads the file from its full path.
                    Assembly asembly = Assembly.LoadFile(fileInfo.FullName);
                    log.Debug("Examine assembly " + asembly.FullName);
                    foreach (var type in asembly.GetTypes())
                    {
                        if (type.IsClass && !type.IsNotPublic && !type.IsAbstract)
                        {                           
                            Type[] types = type.GetInterfaces();
                            bool matchedInterface = false;

                            foreach (var t in types)
                            {
                                // GetInterfaces also returns interfaces inherited through other
                                // interfaces, so a class that implements IRole indirectly still
                                // matches.
                                if (t == objType)
                                {
                                    matchedInterface = true;
                                }
                            }
                            if (matchedInterface)
                            {

                                log.Debug("Create instance");
                                // ok, we found an interface hit let's create an instance of our class in its default instantiation
                                IRole thermo = (IRole)Activator.CreateInstance(type);
                                var name = thermo.GetName();
                                log.Info("Loaded role with name " + name);
                                thermo.InitRole();
                                log.Info("Initialized role with name " + name);
                                serverRoles.Add(thermo);
                                // Role slots are filled by the name each role reports. A role with
                                // one of these names that does not implement the expected
                                // interface throws InvalidCastException, which is logged and
                                // skips that DLL.
                                if (name == "Server Core")
                                {
                                    CoreRole = (IServerRole)thermo;
                                }else if (name == "Input")
                                {
                                    InputRole = (IInputRole)thermo;

                                }else if (name == "Output")
                                {
                                    OutputRole = (IOutputRole)thermo;
                                }
                                else if (name == "Conversion")
                                {
                                    ConversionRole = (IConversionRole)thermo;
                                }
                                created = true;
                               // ok, found one, get out of here
                                break;
                            }
                        }
                    }
                    if(!created)
                    {
                        log.Debug("Ignored " + fileInfo.Name + ", no suitable interface.");
                    }
                }
                catch (ReflectionTypeLoadException e)
                {
                    string text = "";
                    foreach (Exception exception in e.LoaderExceptions)
                    {
                        text += exception.Message + Environment.NewLine;
                    }
                    log.Error(text);
                    continue;
                }
                catch (Exception e)
                {
                    log.Error("Failed to load role from " + fileInfo.Name + ": " + e);
                }
            }
            // This count includes every role added by Init, including any whose slot assignment
            // then failed.
            log.Info(serverRoles.Count + " roles loaded and started");
        }
    }
}
