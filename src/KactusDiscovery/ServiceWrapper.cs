using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Channel of contract T to the application server, at net.tcp://{server}:{port}/{T's name
    /// without its leading I}. net.tcp because the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            string servicio = typeof(T).Name.StartsWith("I") ? typeof(T).Name.Substring(1) : typeof(T).Name;
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + ":" + port + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
