/*
 * Answers each operation of the IKgnmonedWCF contract from that call's inputs and the session's
 * user, company and exit fields. Enter writes every call to the console with the current user, and
 * while no user is set it throws a FaultException, which reaches the client as a SOAP fault.
 */
using System;
using System.ServiceModel;
using System.Threading;
using KgnmonedBD.ServiceReference;

namespace KgnmonedServer
{
    /// <summary>
    /// One instance a session: ProgramLogin remembers the user, AsignaEmpresa the company and
    /// ActualizarSalidas the last program exit; every other call needs a login first.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class KgnmonedService : IKgnmonedWCF
    {
        string user;
        string company = "";
        string exit = "";

        void Enter(string operation)
        {
            Console.WriteLine(operation + " " + user);
            if (user == null)
                throw new FaultException(operation + ": no login in this session");
        }

        /// <summary>
        /// An input "WAITFOR DELAY hh:mm:ss" takes that long on the server, as such a statement does.
        /// </summary>
        static void Run(object input)
        {
            string text = Convert.ToString(input);
            if (text.StartsWith("WAITFOR DELAY "))
                Thread.Sleep(TimeSpan.Parse(text.Substring(14)));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Console.WriteLine("ProgramLogin " + name);
            if (name == "")
            {
                pDataOUT = new object[0];
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { "welcome " + user, pDataIN.Length };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Enter("Generic");
            pDataOUT = new object[] { user, company, exit, pDataIN };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Enter("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Enter("ActualizarSalidas");
            exit = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Enter("BuscarPathProgramaArreglo");
            pDataOUT = new object[] { "programs/" + pArrPrograma[0] + ".exe", "db-" + company + "-" + pStTipUsua + "-" + pStCodUsua, pStParams };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Enter("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Enter("AsignaEmpresa");
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Enter("EjecutarSQL");
            Run(pDataIN[0]);
            pDataOUT = new object[] { pDataIN[0] + " by " + user + " in " + company };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Enter("AS_ApplyUpdates");
            Run(Delta);
            ErrorCount = Delta is object[] rows ? Math.Min(rows.Length, MaxErrors) : 0;
            OwnerData = ProviderName + " " + user;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Enter("AS_GetRecords");
            RecsOut = Params.Length;
            OwnerData = ProviderName + " " + user;
            return new object[] { CommandText, Count, Options, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Enter("AS_DataRequest");
            return ProviderName + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Enter("AS_GetProviderNames");
            return "providers of " + user + " in " + company;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Enter("AS_GetParams");
            object result = new object[] { ProviderName, OwnerData };
            OwnerData = user;
            return result;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Enter("AS_RowRequest");
            OwnerData = user;
            return new object[] { ProviderName, Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Enter("AS_Execute");
            Params = CommandText + " by " + user;
            OwnerData = ProviderName;
        }
    }
}
