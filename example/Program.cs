// Does a desktop client's part: creates AppServerProxy, connects, logs in and makes two calls.
// Usage: dotnet run --project example -- <host> <port> <user> <password>
using System;
using ClientGateway;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var proxy = new AppServerProxy())
            {
                proxy.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int code = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + code);
                if (!string.IsNullOrEmpty(error))
                {
                    Console.WriteLine("Error: " + error);
                }
                if (dataOut is object[])
                {
                    Console.WriteLine("Data out: " + string.Join(", ", (object[])dataOut));
                }
                if (code == 0)
                {
                    Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                    Console.WriteLine("AS_GetProviderNames: " + proxy.AS_GetProviderNames());
                }
            }
        }
    }
}
