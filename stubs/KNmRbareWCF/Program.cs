// Stands in for the Kactus application server: hosts the contract IKNmRbareWCF at net.tcp://localhost:PORT/,
// keeps everything in memory and answers each call from what the call brings.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmRbareBD.ServiceReference;

namespace KNmRbareWCF
{
    public class ProgramService : IProgramService
    {
        private static readonly ConcurrentDictionary<string, object> Providers = new ConcurrentDictionary<string, object>();
        private object user;
        private object company;

        public static ServiceHost Open(string port)
        {
            ServiceHost host = new ServiceHost(typeof(ProgramService));
            host.AddServiceEndpoint(typeof(IProgramService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/");
            host.Open();
            return host;
        }

        private static void Print(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", arguments.Select(Show)) + ")");
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        private object[] Answer(object[] received)
        {
            return new object[] { user, company }.Concat(received).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Print("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Print("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object data;
            RecsOut = Providers.TryGetValue(ProviderName, out data) ? 1 : 0;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Print("AS_DataRequest", ProviderName, Data);
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Print("AS_GetProviderNames");
            return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Print("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Print("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Print("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            user = pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Print("Generic", pDataIN);
            pDataOUT = Answer(pDataIN);
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Print("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Print("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = Answer(pArrPrograma);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("EjecutarSQL", pDataIN);
            pDataOUT = Answer(pDataIN);
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = ProgramService.Open(args[0]);
            Console.WriteLine("KNmRbareWCF listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
