using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server over net.tcp: at valueA, or
    /// at valueB where nothing listens at valueA.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None));
            try
            {
                Channel = Open(factory, valueA);
            }
            catch (EndpointNotFoundException)
            {
                Channel = Open(factory, valueB);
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
