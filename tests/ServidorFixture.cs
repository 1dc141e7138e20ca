using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KRlMotsoBD.Tests
{
    /// <summary>
    /// Starts the stand-in server under Mono on a free port of localhost, keeps what it prints and
    /// stops it at the end.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto;
        readonly List<string> salida = new List<string>();
        Process proceso;

        public ServidorFixture()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string bin = AppContext.BaseDirectory.TrimEnd('/');
            // This takes the build configuration from two folders above the binaries, for example
            // .../bin/Debug/netX gives Debug, so the server comes from the same configuration.
            string configuracion = Path.GetFileName(Path.GetDirectoryName(bin));
            ProcessStartInfo inicio = new ProcessStartInfo("mono", Path.Combine(bin, "../../../../stubs/KRlMotsoWCF/bin", configuracion, "net48/KRlMotsoWCF.exe") + " " + Puerto);
            inicio.RedirectStandardOutput = true;
            salida.Clear();
            proceso = Process.Start(inicio);
            // Lines are added under the same lock that Esperar takes. e.Data is null at end of
            // stream, and Esperar skips it.
            proceso.OutputDataReceived += (sender, e) => { lock (salida) { salida.Add(e.Data); } };
            proceso.BeginOutputReadLine();
            if (!Esperar("KRlMotsoWCF escuchando"))
            {
                throw new Exception("The stand-in server did not start");
            }
        }

        /// <summary>
        /// Waits up to ten seconds for a line of the server's output that starts with texto.
        /// </summary>
        public bool Esperar(string texto)
        {
            // Earlier lines of the same run also match, so a line already printed returns true at
            // once.
            for (int i = 0; i < 100; i++)
            {
                lock (salida)
                {
                    if (salida.Exists(linea => linea != null && linea.StartsWith(texto)))
                    {
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            // Waiting for the exit means Reiniciar starts the new process only after the old one
            // is gone.
            proceso.WaitForExit();
        }
    }
}
