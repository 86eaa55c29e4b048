/*
 * Makes sure the Windows service named alservice is running; if it is not, launches
 * ServiceStarter.exe elevated and collects its text output over a named pipe. StartService waits
 * for the helper to exit, while a pool-thread callback reads the pipe and signals clientConnected
 * and clientDisconnected. The text it stores in Message becomes a ServiceCheckerException.
 */
using System;
using System.IO.Pipes;

using System.Diagnostics;

using System.IO;

using System.Text;

using System.ServiceProcess;



using System.Threading;



namespace ALTool.ServiceChecking

{

    class ServiceChecker

    {
        public void CheckService()
        {
            try
            {
                ServiceController controller = new ServiceController("alservice");
                var status = controller.Status;
                if (status != ServiceControllerStatus.Running)
                    StartService();
            }
            catch (ArgumentException e)
            {
                throw e;
            }
            catch (ServiceCheckerException e)
            {
                throw e;
            }

        }

        string Message { get; set; }
        void StartService()

        {

            // The runas verb asks Windows to start the helper elevated.
            ProcessStartInfo proc_invoke_info = new ProcessStartInfo("ServiceStarter.exe") { Verb = "runas" };
            // The current process id makes the pipe name unique per running instance; the name is
            // passed to the helper as its only argument.
            string pipeName = "altool"+Process.GetCurrentProcess().Id;
            // Inbound only, a single instance, and Asynchronous so that BeginWaitForConnection can
            // be used.
            using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))

            {

                proc_invoke_info.Arguments = pipeName;
                var proc_invoke = Process.Start(proc_invoke_info);
                pipeServer.BeginWaitForConnection(
                    iar =>
                        {
                            try
                            {
                                pipeServer.EndWaitForConnection(iar);

                                ClientConnectedCallback(pipeServer);
                            }
                            catch (ObjectDisposedException)
                            {
                                // The helper exited without connecting, and closing the pipe
                                // ended the wait.
                            }
                            catch (Exception err)
                            {
                                MainWindow.Crash(err);
                            }
                        }, new object());
                proc_invoke.WaitForExit();
                // Throws only if the helper connected, its output has been read to the end, it
                // exited nonzero and wrote something. A connection the exited helper made is
                // already complete, so its callback sets clientConnected within the wait; a helper
                // that never connected raises no error.
                if (clientConnected.WaitOne(5000) && clientDisconnected.WaitOne() && proc_invoke.ExitCode != 0 && !string.IsNullOrEmpty(Message))
                    throw new ServiceCheckerException(Message);
            }

        }

        /// <summary>
        /// Signalled from ClientConnectedCallback: clientConnected as soon as the helper connects,
        /// clientDisconnected after its output has been read to the end.
        /// </summary>
        ManualResetEvent clientConnected = new ManualResetEvent(false); 

        ManualResetEvent clientDisconnected = new ManualResetEvent(false); 

        void ClientConnectedCallback(NamedPipeServerStream server)

        {

            try

            {

                // Signalled before reading so the five-second wait in StartService can succeed
                // while the helper is still writing.
                clientConnected.Set();
                var sb = new StringBuilder();

                string line;
                // ReadLine returns null only when the helper closes its end, so Message holds the
                // full output; disposing the reader also closes the pipe stream.
                using (StreamReader sr = new StreamReader(server))

                    while ((line = sr.ReadLine()) != null)

                        sb.AppendLine(line);


                Message = sb.ToString();
                clientDisconnected.Set();
            }

            catch (Exception e)

            {

                Trace.TraceWarning(e.ToString());

            }

        }

    }
} 
