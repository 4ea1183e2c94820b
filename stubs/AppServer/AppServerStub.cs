// Stand-in for the Kactus application server, which is not here: a WCF host of IAppServerWcf over net.tcp whose
// answers come from one small in-memory SQLite database (providers are its tables). It lets the bridge run; it is not Kactus.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using ComBridge.ServiceReference;
using KactusDiscovery;
using Mono.Data.Sqlite;

namespace AppServerStub
{
    // Mono's dispatcher passes a FaultException's message on only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IAppServerWcf
    {
        private static SqliteConnection db;
        private string user;
        private object company;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            Open(port);
            Console.WriteLine("AppServerStub listening on net.tcp://localhost:" + port + "/KBpBeotoWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Command("CREATE TABLE EMPLEADOS (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT, SALARIO DOUBLE);" +
                "INSERT INTO EMPLEADOS VALUES (1, 'Ana Gomez', 3200.5), (2, 'Luis Perez', 2800), (3, 'Marta Ruiz', 4100);" +
                "CREATE TABLE SALIDAS (PROGRAMA TEXT, HORA TEXT); CREATE TABLE RMT (ENTRADA TEXT)", null).ExecuteNonQuery();
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KBpBeotoWCF");
            ServiceWrapper<IAppServerWcf>.AddKnownTypes(endpoint);
            host.Open();
            return host;
        }

        private static SqliteCommand Command(string sql, object[] args)
        {
            var command = new SqliteCommand(sql, db);
            foreach (object arg in args ?? new object[0])
            {
                command.Parameters.Add(new SqliteParameter { Value = arg });
            }
            return command;
        }

        private static object[] Rows(string sql, object[] args, int count = -1)
        {
            var rows = new List<object>();
            using (var reader = Command(sql, args).ExecuteReader())
            {
                while ((count < 0 || rows.Count < count) && reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(Array.ConvertAll(row, value => value is DBNull ? null : value));
                }
            }
            return rows.ToArray();
        }

        private static object[] Columns(string table)
        {
            using (var reader = Command("SELECT * FROM [" + table + "] LIMIT 0", null).ExecuteReader())
            {
                return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
            }
        }

        private void LoggedIn()
        {
            if (user == null)
            {
                throw new FaultException("La sesion no ha hecho ProgramLogin");
            }
        }

        private T Session<T>(Func<T> operation)
        {
            LoggedIn();
            try
            {
                return operation();
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario vacio";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            return Session(() => string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(row => ((object[])row)[0])));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] sqlParams = Params;
            object[] rows = Session(() => CommandText == "" ? Rows("SELECT * FROM [" + ProviderName + "]", null, Count) : Rows(CommandText, sqlParams, Count));
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string insert = Session(() => "INSERT OR REPLACE INTO [" + ProviderName + "] VALUES (" + string.Join(", ", Columns(ProviderName).Select(c => "?")) + ")");
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Command(insert, row).ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                    if (MaxErrors >= 0 && errors.Count > MaxErrors)
                    {
                        break;
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Session(() => Rows("SELECT * FROM [" + ProviderName + "] WHERE [" + Columns(ProviderName)[0] + "] = ?", new[] { Row }).FirstOrDefault());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Session(() => Columns(ProviderName));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] sqlParams = Params as object[];
            OwnerData = Session(() => Command(CommandText, sqlParams).ExecuteNonQuery());
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Session(() => Data);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            try
            {
                pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return Session(() => DateTime.Now);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Session(() => pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Session(() => new[] { pArrPrograma[0], company, db.DataSource, pStTipUsua, pStCodUsua });
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Session(() => Command("INSERT INTO SALIDAS VALUES (?, ?)", new object[] { pStCodProg, DateTime.Now.ToString("s") }).ExecuteNonQuery());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Session(() => pDataIN.Sum(entry => Command("INSERT INTO RMT VALUES (?)", new[] { entry }).ExecuteNonQuery()));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Session(() => pDataIN);
            return pDataIN.Length;
        }

        public int CalBase(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            LoggedIn();
            double sum = 0, number;
            foreach (object value in pDataIn)
            {
                if (!double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    pDataOut = null;
                    pStError = "No es un numero: " + value;
                    return 1;
                }
                sum += number;
            }
            pDataOut = new object[] { sum };
            pStError = "";
            return 0;
        }
    }
}
