using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    public abstract class BaseExchangeMailFolder<TParentType> : IExchangeMailFolder
        where TParentType : IExchangeMailbox
    {
        /// <summary>
        /// Page size used when messages are read through the lazily paged MessageQueue.
        /// </summary>
        protected static int DefaultPageSize = 100;
        protected TParentType PParent;

        public abstract string Name { get;  }
        /// <summary>
        /// Returns a queue that pages through this folder with GetMessages(page, pageSize).
        /// </summary>
        public IMessageSet GetMessages()
        {
            return new MessageQueue(DefaultPageSize, this);
        }


        public abstract List<IMailMessageStub> GetMessages(int page, int pageSize);
        public IExchangeMailbox Mailbox {
            get { return PParent; }
        }
    }
}
