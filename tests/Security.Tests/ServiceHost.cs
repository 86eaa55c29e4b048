using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The service as its README starts it (mono ALService.exe -console), from a copy of its build
    /// output in a folder of its own, with its own registry and event-log store.
    /// </summary>
    public class RunningService : IDisposable
    {
        public readonly string Dir;
        private readonly Process process;
        private readonly ManualResetEvent started = new ManualResetEvent(false);
        public readonly System.Text.StringBuilder Output = new System.Text.StringBuilder();

        public const string LockedSid = "S-1-5-21-1000-2000-3000-1101";

        public RunningService() : this(null) { }

        public static RunningService Prepared(Action<string> prepare)
        {
            return new RunningService(prepare);
        }

        protected RunningService(Action<string> prepare)
        {
            Dir = Path.Combine(Path.GetTempPath(), "alservice-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(TestPaths.Root, "ALService", "bin", TestPaths.Configuration), Dir);
            File.WriteAllText(Path.Combine(Dir, "alinfo.xml"), AlInfoXml(
                "S-1-5-21-1000-2000-3000-1101", "S-1-5-21-1000-2000-3000-1102", "S-1-5-21-1000-2000-3000-1103"));
            if (prepare != null)
                prepare(Dir);

            // Console.ReadKey waits for a key only on a terminal, so the console runs in one (script).
            var info = new ProcessStartInfo("script", "-qfec \"mono ALService.exe -console\" /dev/null")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            process = new Process { StartInfo = info };
            process.OutputDataReceived += (o, e) =>
            {
                lock (Output) Output.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains("Press any key to stop"))
                    started.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            if (!started.WaitOne(TimeSpan.FromSeconds(90)))
                throw new InvalidOperationException("The service did not start:\n" + Output);
        }

        public static string AlInfoXml(params string[] sids)
        {
            var items = string.Concat(Array.ConvertAll(sids, s =>
                "<ALObj><DCName>dc1</DCName><Workstation>WS-" + s.Substring(s.Length - 2) + "</Workstation><strSid>" + s + "</strSid></ALObj>"));
            return "<ArrayOfALObj xmlns=\"http://schemas.datacontract.org/2004/07/ALService.Entities.ALInfos\" " +
                   "xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" + items + "</ArrayOfALObj>";
        }

        /// <summary>Presses a key, as a console user stops it, and waits for it to save and exit.</summary>
        public bool Stop()
        {
            if (process.HasExited)
                return true;
            process.StandardInput.WriteLine("x");
            process.StandardInput.Flush();
            return process.WaitForExit(60000);
        }

        public void Dispose()
        {
            if (!Stop())
                process.Kill();
            if (Environment.GetEnvironmentVariable("KEEP_SERVICE_DIR") == null)
                try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            // Only the build output: state files left by a manual run stay behind.
            foreach (var file in Directory.GetFiles(from))
                if (new[] { ".exe", ".dll", ".config", ".pdb", ".so" }.Contains(Path.GetExtension(file)))
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<RunningService> { }
}

namespace Security.Tests
{
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Linq;

    /// <summary>
    /// Channels through the console's own service contracts (ALTool.ALService), to the addresses
    /// in the service's ALService.exe.config. Mono cannot look the console's contracts up from a
    /// config file (that loads WPF), so the endpoints are made here.
    /// </summary>
    static class Clients
    {
        static string Address(string contract)
        {
            var config = XDocument.Load(Path.Combine(TestPaths.Root, "ALService", "App.config"));
            return config.Descendants("endpoint")
                         .Where(e => ((string)e.Attribute("contract")).EndsWith("." + contract))
                         .Select(e => (string)e.Attribute("address"))
                         .Single(a => a.Contains("://"));
        }

        static Binding Binding(string address)
        {
            if (address.StartsWith("http"))
                return new BasicHttpBinding { MaxReceivedMessageSize = 64 << 20, SendTimeout = TimeSpan.FromSeconds(20) };
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 64 << 20, SendTimeout = TimeSpan.FromSeconds(20) };
        }

        public static T Create<T>()
        {
            string address = Address(typeof(T).Name);
            return new ChannelFactory<T>(Binding(address), address).CreateChannel();
        }

        public static T Create<T>(object callback)
        {
            string address = Address(typeof(T).Name);
            return new DuplexChannelFactory<T>(new InstanceContext(callback), Binding(address), address).CreateChannel();
        }

        /// <summary>
        /// One of the console's own proxy classes (ALInfoClient, ...) on the service's endpoint,
        /// set up by its DuplexClientBase constructor that takes a binding and an address.
        /// </summary>
        public static TClient ConsoleClient<TClient>(object callback)
        {
            var client = (TClient)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TClient));
            string address = Address(typeof(TClient).BaseType.GetGenericArguments()[0].Name);
            typeof(TClient).BaseType.GetConstructor(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new[] { typeof(InstanceContext), typeof(Binding), typeof(EndpointAddress) }, null)
                .Invoke(client, new object[] { new InstanceContext(callback), Binding(address), new EndpointAddress(address) });
            return client;
        }

        public static T CreateWeb<T>(string endpoint)
        {
            var config = XDocument.Load(Path.Combine(TestPaths.Root, "ALService", "App.config"));
            var baseAddress = config.Descendants("add").Select(e => (string)e.Attribute("baseAddress")).Single(a => a.StartsWith("http"));
            return new ChannelFactory<T>(Binding(baseAddress), baseAddress + endpoint).CreateChannel();
        }
    }
}
