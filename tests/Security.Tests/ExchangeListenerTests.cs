extern alias service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using service::ALService.RemoteControl.Listeners.MSExchange;
using service::ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using service::ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;
using Xunit;

namespace Security.Tests
{
    public class ExchangeListenerTests
    {
        class Message : IMailMessageStub
        {
            public int Number;
            public void Delete() { }
            public void SetAsRead() { }
            public IMailMessage Open() { return null; }
        }

        // A folder of numbered messages; every page after the first answers only after a delay.
        class Folder : IExchangeMailFolder
        {
            public int Messages;
            public int Delay;
            public List<IMailMessageStub> GetMessages(int page, int pageSize)
            {
                if (page > 0)
                    Thread.Sleep(Delay);
                int first = page * pageSize;
                return Enumerable.Range(first, Math.Max(0, Math.Min(pageSize, Messages - first)))
                    .Select(n => (IMailMessageStub)new Message { Number = n }).ToList();
            }
            public IMessageSet GetMessages() { return new MessageQueue(2, this); }
            public string Name { get { return "Inbox"; } }
            public IExchangeMailbox Mailbox { get { return null; } }
        }

        static int[] Read(IEnumerable<IMailMessageStub> messages, int pause)
        {
            var read = new List<int>();
            foreach (Message m in messages)
            {
                read.Add(m.Number);
                Thread.Sleep(pause);
            }
            return read.ToArray();
        }

        [Fact]
        public void MessageQueueReadsEveryPageEachTimeItIsEnumerated()
        {
            var all = new[] { 0, 1, 2, 3, 4 };
            var queue = new Folder { Messages = 5 }.GetMessages();
            Assert.Equal(all, Read(queue, 0));
            Assert.Equal(all, Read(queue, 0));
            Assert.Equal(new[] { 0 }, Read(queue.Take(1), 0));
            Assert.Equal(all, Read(queue, 0));

            // The next page is still being fetched when the current one has been read.
            Assert.Equal(new[] { 0, 1, 2 }, Read(new Folder { Messages = 3, Delay = 500 }.GetMessages(), 100));
        }

        // Built by reflection, so the test project needs no reference to System.DirectoryServices.
        static ADNavigator Navigator(string dn) { return (ADNavigator)Activator.CreateInstance(typeof(ADNavigator), dn); }

        [Fact]
        public void NavigatorsForTheSameObjectAreOneInASet()
        {
            var servers = new[] { Navigator("CN=Exch1,CN=Servers,DC=corp,DC=test"), Navigator("cn=exch1,cn=servers,dc=corp,dc=test") };
            Assert.Single(new HashSet<ADNavigator>(servers));
        }
    }
}
