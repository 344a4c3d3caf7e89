namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Connects a service contract to the app server: a channel of T over net.tcp, security
    /// None, at net.tcp://host:port/. net.tcp carries the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
