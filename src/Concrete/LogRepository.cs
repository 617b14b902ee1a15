using System;
using System.IO;

namespace Model.Concrete
{
    /// <summary>
    /// Appends timestamped lines to Facturacion.log in the working directory.
    /// </summary>
    public static class LogRepository
    {
        private static readonly object candado = new object();

        public static void append(string text)
        {
            lock (candado)
            {
                File.AppendAllText("Facturacion.log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
            }
        }
    }
}
