using System;
using System.ServiceProcess;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using System.Security.Permissions;
using System.Threading;
using System.ComponentModel;




namespace ServiceStarter
{
    /// <summary>
    /// The exit code tells the caller the outcome: 0 for running or unreported, 1 when an error
    /// message was sent.
    /// </summary>
    class Program
    {
        /// <summary>
        /// This method is called after ServiceStarter has been launched via UAC
        /// and elevated to run with administrative privileges.
        /// ServiceStarter will attempt to start the alservice windows service.
        /// It will write any error messages encountered while starting alservice
        /// to stderr. It should complete its work instantaneously.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                // Args[0] is the name of the pipe that ServiceStarter should connect
                // to in order to report errors back to the win32 application that
                // requested that Service Starter run as administrator.
                string pipeName = args[0];

                // Open a connection to the pipe. Service starter will write to stderr
                // if there was a problem starting the alservice windows service.
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Connect with no timeout blocks until the requesting app has created the pipe
                    // server, so that app must create it before launching this helper.
                    pipeClient.Connect();

                    try
                    {
                        // Attempt to start the service
                        ServiceController service = new ServiceController("alservice");

                        // Wait for the service to transition at least once before beginning
                        // to be polling its status to see if it has finished starting (or
                        // fail to start)
                        while (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.Running)
                        {
                            Thread.Sleep(100);
                            service.Refresh();
                        }

                        // A service that settled as Stopped is the only case that needs Start; one
                        // already Running skips straight to success.
                        if (service.Status != ServiceControllerStatus.Running)
                        {
                            service.Start();

                            // Start only sends the request, so poll until Running, or until a
                            // service that fails after accepting the request is Stopped again,
                            // which is reported as an error.
                            service.Refresh();
                            while (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.Stopped)
                            {
                                Thread.Sleep(100);
                                service.Refresh();
                            }
                            if (service.Status == ServiceControllerStatus.Stopped)
                                throw new InvalidOperationException("The alservice service stopped after it was started.");
                        }

                        return 0;
                    }
                    catch (Exception ex)
                    {
                        // Prefer the inner message, because ServiceController usually wraps the
                        // Win32 failure in an InvalidOperationException whose own text is less
                        // specific.
                        string exceptionMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;

                        // We can suppress this message if alservice is already
                        // running (which is indicated via a specific exception)
                        if (ex.InnerException != null 
                            && ex.InnerException is Win32Exception 
                            && (ex.InnerException as Win32Exception).NativeErrorCode == 1056)
                        {
                            return 0;
                        }
                        else
                        {
                            // Write error message to stderr so that the client knows that
                            // there was a problem starting alservice
                            using(StreamWriter stderr = new StreamWriter(pipeClient))
                            {
                                // Write the message popped off of the exception stack to stderr
                                stderr.WriteLine(exceptionMessage);
                            }
                            // Exit code 1 is returned only after the error text has been written
                            // and the writer disposed, which flushes it to the pipe.
                            return 1;
                        }
                    }
                }

            }
            // There was a problem connecting to stderr. The pipe was probably closed,
            // which indicates a problem in the client. Move on.
            catch (Exception)
            {
                // Any failure outside the inner handler, including a missing args[0] or a failed
                // pipe connection, ends here and reports success, so the caller sees exit code 0.
                return 0;
            }
        }
    }
}
