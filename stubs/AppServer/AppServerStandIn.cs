// Stand-in for the application server: a plain WCF host of the IAppServerWcf contract, whose answers
// are computed from the requests or from what earlier requests stored. It prints each call it gets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ClientGateway.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IAppServerWcf
    {
        // One store for the whole server: data and parameters by provider name.
        private static readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        // The user this session logged in as; null until ProgramLogin succeeds.
        private string user;

        public static void Main(string[] args)
        {
            using (Open(int.Parse(args[0])))
            {
                Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/IAppServerWcf");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IAppServerWcf");
            host.Open();
            return host;
        }

        private static string Show(object value)
        {
            if (value is byte[])
            {
                return "byte[" + ((byte[])value).Length + "]";
            }
            if (value is object[])
            {
                return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            }
            return value == null ? "null" : value.ToString();
        }

        private static void Print(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
        }

        // Prints the call; every operation but ProgramLogin needs a logged-in session.
        private void Call(string operation, params object[] args)
        {
            Print(operation, args);
            if (user == null)
            {
                throw new FaultException(operation + ": la sesion no ha ingresado (ProgramLogin)");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", pDataIN);
            var name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            var password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pStError = string.IsNullOrEmpty(name) ? "Falta el usuario" : "Falta la clave";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (data)
            {
                // A delta adds its changes to the data packet the provider already holds.
                object stored;
                data.TryGetValue(ProviderName, out stored);
                data[ProviderName] = stored == null ? Delta : ((byte[])stored).Concat((byte[])Delta).ToArray();
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object records;
            lock (data)
            {
                data.TryGetValue(ProviderName, out records);
            }
            RecsOut = records == null ? 0 : 1;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (data)
            {
                return string.Join(",", data.Keys.OrderBy(name => name, StringComparer.Ordinal));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            object stored;
            lock (parameters)
            {
                parameters.TryGetValue(ProviderName, out stored);
            }
            return stored;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("AS_Execute: falta el texto del comando");
            }
            lock (parameters)
            {
                parameters[ProviderName] = Params;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)Path.Combine(pStParams, program.ToString())).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            var sql = pDataIN[0] as string;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = null;
                pStError = "Falta el texto SQL";
                return 1;
            }
            pDataOUT = new object[] { sql };
            pStError = "";
            return 0;
        }
    }
}
