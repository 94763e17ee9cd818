// Does the COM client's part: creates KNmRbare as the Delphi/MIDAS program does, logs in, keeps one data packet and reads it back.
// Arguments: host port user password data
using System;
using System.Text;
using KNmRbareBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmRbare server = new KNmRbare())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + result + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                object ownerData = null;
                object parameters = DBNull.Value;
                int errorCount, recsOut;
                server.AS_ApplyUpdates("example", Encoding.UTF8.GetBytes(args[4]), -1, out errorCount, ref ownerData);
                byte[] packet = (byte[])server.AS_GetRecords("example", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(packet));
            }
        }
    }
}
