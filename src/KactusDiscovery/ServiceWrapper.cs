using System.ServiceModel;

namespace KactusDiscovery
{
/// <summary>
/// Opens a channel of the contract T to the app server at servidor (host) and puerto (TCP port).
/// </summary>
public class ServiceWrapper<T>
{
    public T Channel { get; private set; }

    public ServiceWrapper(string servidor, string puerto)
    {
        // net.tcp gives the session that the contract requires; there are no Windows credentials.
        NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
        EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
        Channel = new ChannelFactory<T>(binding, address).CreateChannel();
    }
}
}
