using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal hacia el servicio valueB (su ruta) del servidor valueA (host:puerto), sobre
    /// net.tcp, sin seguridad.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
