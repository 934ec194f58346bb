/*
 * Wraps one IDataSource so the input role can start, stop, update and identify it; every member
 * forwards to the wrapped source, and the public field exposes it for event delivery.
 */
using Valvavel.Contracts.Server;

namespace Valvavel.Server.Roles.InputRole
{
    public class DataSourceController
    {
        public IDataSource dataSource; 
        
        public DataSourceController(IDataSource dataSource)
        {
            this.dataSource = dataSource; 
        }
        
        public void Start()
        {
            dataSource.Start();
        }

        public void Stop()
        {
            dataSource.Stop();
        }

        public string Identifier
        {
            get { return dataSource.Identifier; }
        }

        internal void Update()
        {
            dataSource.Update();
        }
    }
}
