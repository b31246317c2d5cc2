using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/");
            // The binding has no transport security, so the server's NetTcpBinding must also use
            // SecurityMode.None or connecting fails.
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion).CreateChannel();
        }
    }
}
