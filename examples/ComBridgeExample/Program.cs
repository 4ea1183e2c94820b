/*
 * Connects to the server, logs in, lists the providers, reads every row of the first one, then
 * asks the server for its date and for that provider's row count. Set_Appserver and ProgramLogin
 * run first because the later calls assume a session that is already logged in. The command line
 * gives four values in order: host, port and the two login values.
 */
using System;
using System.Runtime.InteropServices;
using ComBridge;
using Midas;

namespace ComBridgeExample
{
    // Does the MIDAS host's part: creates the bridge, joins it to the app server and calls it through both interfaces.
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Activator builds the bridge from its type through the parameterless constructor. The
            // result is cast to the class so that Dispose can be called in finally.
            var bridge = (AppServerBridge)Activator.CreateInstance(typeof(AppServerBridge));
            try
            {
                // One object is seen through two interfaces: the Kactus calls go through
                // IAppServerBridge and the AS_ calls go through the MIDAS IAppServer.
                IAppServerBridge kactus = bridge;
                IAppServer midas = bridge;
                // DBNull.Value stands for "no parameters", which the tests show the bridge
                // accepts. ownerData goes in as null and is passed by ref.
                object dataOut, ownerData = null, sqlParams = DBNull.Value;
                string error;
                int recsOut;

                kactus.Set_Appserver(args[0], args[1]);
                // A nonzero result means the login failed and error holds the reason. The early
                // return still runs finally.
                if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return;
                }
                string providers = (string)midas.AS_GetProviderNames();
                Console.WriteLine("Providers: " + providers);
                // The provider names arrive as one comma-separated string. For "A,B" this picks
                // "A".
                string provider = providers.Split(',')[0];
                // With null CommandText, the whole provider is read. Each item of the returned
                // array is itself an object[] row, which is what the foreach relies on.
                var rows = (object[])midas.AS_GetRecords(provider, -1, out recsOut, 0, null, ref sqlParams, ref ownerData);
                Console.WriteLine(provider + ": " + recsOut + " rows");
                foreach (object[] row in rows)
                {
                    Console.WriteLine("  " + string.Join(" | ", row));
                }
                Console.WriteLine("Server date: " + kactus.BuscarFechaServidor());
                kactus.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM " + provider }, out dataOut, out error);
                // dataOut is an array of rows, so [0][0] is the first column of the first row,
                // which here is the COUNT(*) value.
                Console.WriteLine("EjecutarSQL count: " + ((object[])((object[])dataOut)[0])[0]);
            }
            catch (COMException e)
            {
                // Server faults reach this code as COMException.
                Console.WriteLine("COMException: " + e.Message);
            }
            finally
            {
                bridge.Dispose();
            }
        }
    }
}
