// Logs in to the application server through KIgNgraf and prints what it reads.
// Arguments: host port user password.
using System;
using KIgNgrafBD;

using (var kactus = new KIgNgraf())
{
    kactus.Set_Appserver(args[0], args[1]);
    if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out object usuario, out string error) != 0)
    {
        Console.WriteLine("Login failed: " + error);
        return 1;
    }
    Console.WriteLine("Login: " + string.Join(", ", (object[])usuario));
    Console.WriteLine("Server date: " + kactus.BuscarFechaServidor());
    Console.WriteLine("Providers:\n" + kactus.AS_GetProviderNames());
    kactus.EjecutarSQL(new object[] { "SELECT COD_PROG, PATH FROM PROGRAMAS" }, out object filas, out error);
    Console.WriteLine("PROGRAMAS:");
    foreach (object fila in (object[])filas)
        Console.WriteLine(fila);
}
return 0;
