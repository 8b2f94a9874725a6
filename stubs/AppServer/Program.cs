// Stand-in for the application server behind IKIgNgrafWCF, which can't be had here: a WCF
// ServiceHost run under Mono, one service instance per session, over an SQLite database.
// Start: mono AppServer.exe PORT DATABASE (a new DATABASE is created from seed.sql).
// Rows travel as text: a row's values joined by tabs, rows joined by newlines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KIgNgrafBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    static class Program
    {
        internal static string Database;

        static void Main(string[] args)
        {
            bool nueva = !File.Exists(args[1]);
            Database = "Data Source=" + args[1];
            if (nueva)
                Service.Query(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql")), new object[0]);

            string address = "net.tcp://localhost:" + args[0] + "/IKIgNgrafWCF";
            var host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKIgNgrafWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("Listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class Service : IKIgNgrafWCF
    {
        string user;
        object company;

        internal static List<object[]> Query(string sql, IEnumerable<object> values)
        {
            using (var db = new SqliteConnection(Program.Database))
            {
                db.Open();
                using (var cmd = db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var value in values)
                        cmd.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                    var rows = new List<object[]>();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    return rows;
                }
            }
        }

        static string Line(IEnumerable<object> values)
        {
            return string.Join("\t", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        static string Text(IEnumerable<object[]> rows)
        {
            return string.Join("\n", rows.Select(Line));
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static List<string> Columns(string provider)
        {
            return Query("PRAGMA table_info(" + Quote(provider) + ")", new object[0]).Select(r => (string)r[1]).ToList();
        }

        void SesionAbierta()
        {
            if (user == null)
                throw new FaultException("La sesión no está abierta: ingrese primero");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var rows = Query("SELECT COD_USUA, NOMBRE FROM USUARIOS WHERE COD_USUA = ? AND CLAVE = ?", pDataIN);
            if (rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            user = (string)rows[0][0];
            pDataOUT = rows[0];
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            SesionAbierta();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            SesionAbierta();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            SesionAbierta();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            SesionAbierta();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1)).Select(Line).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            SesionAbierta();
            Query("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE COD_PROG = ?", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            SesionAbierta();
            pDataOUT = pArrPrograma.Select(programa =>
            {
                var rows = Query("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = ?", new[] { programa });
                return (object)(rows.Count == 0 ? "" : Convert.ToString(rows[0][0]));
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            SesionAbierta();
            return Convert.ToInt32(Query("INSERT INTO RMT (DATOS) VALUES (?) RETURNING ID", new object[] { Line(pDataIN) })[0][0]);
        }

        public object AS_GetProviderNames()
        {
            SesionAbierta();
            return Text(Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            SesionAbierta();
            return string.Join("\t", Columns(ProviderName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            SesionAbierta();
            var rows = Query(CommandText == "" ? "SELECT * FROM " + Quote(ProviderName) : CommandText, Params ?? new object[0]);
            if (Count != -1)
                rows = rows.Take(Count).ToList();
            RecsOut = rows.Count;
            return Text(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            SesionAbierta();
            ErrorCount = 0;
            var failed = new List<string>();
            foreach (var row in ((string)Delta).Split('\n'))
            {
                var values = row.Split('\t');
                try
                {
                    Query("INSERT OR REPLACE INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", values.Select(v => "?")) + ")", values);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                    failed.Add(row);
                    if (MaxErrors != -1 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return failed.Count == 0 ? null : string.Join("\n", failed);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            SesionAbierta();
            var rows = Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(Columns(ProviderName)[0]) + " = ?", new[] { Row });
            return rows.Count == 0 ? null : Line(rows[0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            SesionAbierta();
            Query(CommandText, Params == null ? new object[0] : new[] { Params });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            SesionAbierta();
            var rows = Query((string)Data[0], Data.Skip(1));
            return rows.Count == 0 ? null : rows[0][0];
        }
    }

    /// <summary>
    /// Sends every exception of an operation as a fault carrying its message, built so that the
    /// .NET client understands it and keeps the session.
    /// </summary>
    class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var content = MessageFault.CreateFault(new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, content, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
