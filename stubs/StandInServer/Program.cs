// Stand-in server program: starts the stand-in services on this machine and waits until it is stopped.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        /// <summary>
        /// StandInServer.exe: the SISS gateway on 127.0.0.1:8000 (the address that SissRequest calls) and the
        /// other services on the ports of StandInServer.exe.config
        /// </summary>
        public static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            using (var siss = new Server(8000, Siss.Handle))
            using (var fhir = new Server(int.Parse(ConfigurationManager.AppSettings["FhirPort"]), new FhirServer().Handle))
            using (var mef = new Server(int.Parse(ConfigurationManager.AppSettings["MefPort"]), new MefServer(Path.Combine(folder, "data.xml"), Path.Combine(folder, "certs", "SanitelCF.pfx")).Handle))
            {
                Console.WriteLine("SISS gateway: " + siss.Url);
                Console.WriteLine("Veneto FHIR server: " + fhir.Url);
                Console.WriteLine("MEF services: " + mef.Url);
                Console.WriteLine("Stand-in server running; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
