using ALService.Entities.MonitoredServers;


namespace ALService.Infrastructure
{
    class ResourceManager
    {
        private object csObj = new object();

        public static ResourceManager Instance { get; private set; }

        static ResourceManager()
        {
            Instance = new ResourceManager();
        }

        private ResourceManager()
        {

        }

        public void MonitoringRun(MonitoredServer server)
        {
            
        }

        public void MonitoringStopped(MonitoredServer server)
        {
            
        }
    }
}
