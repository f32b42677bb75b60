// What a COM caller does with KgnmonedBD.Kgnmoned:
//   dotnet run --project example -- ADDRESS_A ADDRESS_B USER COMPANY "SQL STATEMENT"
using System;
using KgnmonedBD;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Kgnmoned kgnmoned = new Kgnmoned())
            {
                // The second address is used where nothing listens at the first, as
                // SetAppserverFallsBackToTheSecondAddress in the tests shows.
                kgnmoned.Set_Appserver(args[0], args[1]);

                object loginOut;
                string error;
                int login = kgnmoned.ProgramLogin(new object[] { args[2] }, out loginOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Text(loginOut) + " " + error);
                // A nonzero result means the login was refused, and the calls below need a
                // logged-in session.
                if (login != 0)
                    return;

                kgnmoned.AsignaEmpresa(new object[] { args[3] });
                Console.WriteLine("AsignaEmpresa: " + args[3]);

                object sqlOut;
                int sql = kgnmoned.EjecutarSQL(new object[] { args[4] }, out sqlOut, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + Text(sqlOut) + " " + error);

                Console.WriteLine("BuscarFechaServidor: " + kgnmoned.BuscarFechaServidor());
            }
        }

        static string Text(object value)
        {
            // Arrays print as their elements in brackets, so { "welcome ana", 1 } prints as
            // [welcome ana, 1]; any other value goes through Convert.ToString, which turns null
            // into an empty string.
            return value is object[] values ? "[" + string.Join(", ", values) + "]" : Convert.ToString(value);
        }
    }
}
