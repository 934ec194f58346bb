/*
 * Describes a server service device with its plugins, roles, type, linked players and data
 * sources, and an RSA public key. The constructor creates all four lists empty.
 */
using System.Collections.Generic;
using AldeVel.Models.Common;
using AldeVel.Models.Base;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace AldeVel.Models
{
    public class Service : ConnectedDevice
    {
        public bool IsPrimary { get; set; }

        public string HostName { get; set; }

        public List<ServicePlugin> Plugins { get; set; }

        public List<ServiceRole> Roles { get; set; }

        public ServiceType Type { get; set; }
        public List<Player> Players { get; set; }
        public List<DataSource> DataSources { get; set; }
        public string RsaEncryptionPublicKey { get; set; }

        /// <summary>
        /// Modules has no field of its own; it reads and writes the inherited metadata under the
        /// "modules" key. The two attributes leave it out of both JSON and data-contract
        /// serialization.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public string Modules
        {
            get { return GetMetaData("modules"); }
            set { SetMetaData("modules", value); }
        }
        public Service() {
            Plugins = new List<ServicePlugin>();
            Roles = new List<ServiceRole>();
            Players= new List<Player>();
            DataSources = new List<DataSource>();
        }
        
    }
}
