using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    public class ServiceStarterTests
    {
        [Fact]
        public void ReportsTheStartErrorThroughThePipe()
        {
            string pipeName = "starter-test-" + Process.GetCurrentProcess().Id;
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
            {
                var exe = Path.Combine(TestPaths.Root, "ServiceStarter", "bin", TestPaths.Configuration, "ServiceStarter.exe");
                var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + pipeName) { UseShellExecute = false });
                server.WaitForConnection();
                Task<string> message = new StreamReader(server).ReadToEndAsync();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(1, process.ExitCode);
                Assert.False(string.IsNullOrWhiteSpace(message.Result));
            }
        }
    }
}
