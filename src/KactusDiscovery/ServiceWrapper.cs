using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal hacia el servicio (su ruta) del servidor (host:puerto), sobre net.tcp, sin
    /// seguridad.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }
    }
}
