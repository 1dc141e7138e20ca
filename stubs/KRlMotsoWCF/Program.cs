// Stand-in for the KRlMotsoWCF application server, which can't be had here: a small working
// WCF service for the contract IKRlMotsoWCF, run on Mono, over one in-memory SQLite database
// that stands in for the server's database.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KRlMotsoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KRlMotsoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IKRlMotsoWCF
    {
        /// <summary>
        /// One database for every session, empty at start.
        /// </summary>
        static readonly SqliteConnection db = Abrir();

        string usuario;

        static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        void VerificaSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
        }

        /// <summary>
        /// A command whose values are bound as @p1, @p2, ...
        /// </summary>
        static SqliteCommand Comando(string sql, object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, db);
            for (int i = 0; i < valores.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
            }
            return comando;
        }

        static int Ejecutar(string sql, object[] valores)
        {
            lock (db)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                {
                    return comando.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// At most max rows (all of them when max is -1), a database NULL as null, and the column
        /// names in columnas.
        /// </summary>
        static List<object> Consultar(string sql, object[] valores, int max, out object[] columnas)
        {
            List<object> filas = new List<object>();
            lock (db)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    columnas = new object[lector.FieldCount];
                    for (int i = 0; i < lector.FieldCount; i++)
                    {
                        columnas[i] = lector.GetName(i);
                    }
                    while ((max == -1 || filas.Count < max) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        for (int i = 0; i < fila.Length; i++)
                        {
                            if (fila[i] is DBNull)
                            {
                                fila[i] = null;
                            }
                        }
                        filas.Add(fila);
                    }
                }
            }
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificaSesion();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                string[] marcas = new string[fila.Length];
                for (int i = 0; i < fila.Length; i++)
                {
                    marcas[i] = "@p" + (i + 1);
                }
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", marcas) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificaSesion();
            object[] columnas;
            List<object> filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params, Count, out columnas);
            RecsOut = filas.Count;
            return filas.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificaSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            VerificaSesion();
            object[] columnas;
            List<string> nombres = new List<string>();
            foreach (object[] fila in Consultar("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0], -1, out columnas))
            {
                nombres.Add((string)fila[0]);
            }
            return string.Join(",", nombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificaSesion();
            object[] columnas;
            Consultar("SELECT * FROM " + ProviderName, new object[0], 0, out columnas);
            return columnas;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] columnas = (object[])AS_GetParams(ProviderName, ref OwnerData);
            List<object> filas = Consultar("SELECT * FROM " + ProviderName + " WHERE " + columnas[0] + " = @p1", new object[] { Row }, 1, out columnas);
            return filas.Count == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificaSesion();
            Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificaSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificaSesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificaSesion();
            List<object> salida = new List<object>(pArrPrograma);
            salida.Add(pStParams);
            salida.Add(pStTipUsua);
            salida.Add(pStCodUsua);
            pDataOUT = salida.ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificaSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificaSesion();
            Console.WriteLine("AsignaEmpresa " + pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificaSesion();
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            try
            {
                pDataOUT = new object[] { Ejecutar((string)pDataIN[0], valores) };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }
    }

    /// <summary>
    /// Mono 6.8 drops the operations' [ServiceKnownType(typeof(object[]))] for synchronous
    /// operations, so an object[] inside an object fails to serialize and the session drops. This
    /// serializer behaviour puts the known type back.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes);
            tipos.Add(typeof(object[]));
            return new DataContractSerializer(type, name, ns, tipos);
        }
    }

    /// <summary>
    /// Mono 6.8's fault replies carry no RelatesTo header and an empty fault code, so a .NET client
    /// gets "The server did not provide a meaningful reply". This handler builds the fault itself,
    /// so any exception in an operation reaches the client as a FaultException with its message.
    /// There is no OperationContext when the reply itself could not be written.
    /// </summary>
    class ManejadorDeErrores : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            if (OperationContext.Current != null)
            {
                fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
            {
                despachador.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8090") + "/KRlMotsoWCF";
            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKRlMotsoWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorDeErrores());
            host.Open();
            Console.WriteLine("KRlMotsoWCF escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
