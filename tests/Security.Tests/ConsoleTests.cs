using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using ALTool.ALService;
using ALTool.Clients;
using Xunit;

namespace Security.Tests
{
    public class ConsoleTests
    {
        class UnreachableClient : DefaultServiceClient<SecuritySettingsClient, ISecuritySettings>
        {
            protected override SecuritySettingsClient CreateClient()
            {
                return null;
            }

            public void CallInDedicatedThread(Action<SecuritySettingsClient> act)
            {
                ServiceAction(act, true);
            }
        }

        class MessageListener : TraceListener
        {
            readonly string text;
            public readonly ManualResetEvent Seen = new ManualResetEvent(false);

            public MessageListener(string text)
            {
                this.text = text;
            }

            public override void Write(string message)
            {
                if (message != null && message.Contains(text))
                    Seen.Set();
            }

            public override void WriteLine(string message)
            {
                Write(message);
            }
        }

        // Start and commands (jobs 16, 17): a call queued on its own thread whose retry fails as
        // well is traced, and the console lives on.
        [Fact]
        public void DedicatedThreadCallWhoseRetryFailsIsTraced()
        {
            var listener = new MessageListener("service unreachable in the console test");
            Trace.Listeners.Add(listener);
            try
            {
                new UnreachableClient().CallInDedicatedThread(x => { throw new EndpointNotFoundException("service unreachable in the console test"); });
                Assert.True(listener.Seen.WaitOne(30000));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
