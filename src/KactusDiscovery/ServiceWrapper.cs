using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server over net.tcp: at address, or
    /// at fallbackAddress where nothing listens at address.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string fallbackAddress)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None));
            try
            {
                Channel = Open(factory, address);
            }
            catch (EndpointNotFoundException)
            {
                Channel = Open(factory, fallbackAddress);
            }
        }

        private static T Open(ChannelFactory<T> factory, string address)
        {
            T channel = factory.CreateChannel(new EndpointAddress(address));
            ((ICommunicationObject)channel).Open();
            return channel;
        }
    }
}
