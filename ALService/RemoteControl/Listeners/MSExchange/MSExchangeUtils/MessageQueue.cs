/*
 * Enumerates mail message stubs from an Exchange folder page by page, fetching the next page on a
 * worker thread while the caller reads the current one. MessageQueue holds one MessageEnumerator
 * and returns that same instance, reset, from every GetEnumerator call, so enumerations of one
 * queue share state and must not overlap. The worker writes the fetched page or error into
 * pAsyncValues and asyncEx, and LoadPage reads them only after Join.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Net;
using ALService.MSE;
using ALService.Infrastructure;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
	public class MessageQueue: IMessageSet
    {
        // Fields
        readonly IExchangeMailFolder pFld;
        readonly int pPageSize;

        readonly MessageEnumerator pLastME;

        // Properties

        public int Count { get { return pLastME.Count; } }

        // Constructors

        public MessageQueue(int pageSize, IExchangeMailFolder folder)
        {
            pPageSize = pageSize;
            pFld = folder;

            pLastME = new MessageEnumerator(pPageSize, pFld);
        }

        #region Interface IMessageSet

        public IEnumerator<IMailMessageStub> GetEnumerator()
        {
			pLastME.Reset();
            return pLastME;
        }

		IEnumerator IEnumerable.GetEnumerator()
		{
			pLastME.Reset();
			return pLastME;
		}
		
		#endregion 
    }

    public class MessageEnumerator : IEnumerator<IMailMessageStub>
    {
        // Fields
        readonly int pPageSize;
        int pPageNumber = -1;
        int pIndex = -1;
        List<IMailMessageStub> pValues;

        readonly IExchangeMailFolder pFld;

        private Thread pageLoadThread;
        private List<IMailMessageStub> pAsyncValues;

        private Exception asyncEx;

        // Properties

        public int Count 
        {
            // A positive page size reports -1. With a page size of 0 or less, the first call
            // fetches the whole folder as page 0 and returns its count, or 0 if the fetch is
            // empty.
            get
            { return pPageSize > 0 ? -1/*infinity*/ : pValues != null ? pValues.Count : LoadPage(0) ? pValues.Count : 0; }
        }

        // Constructors

        public MessageEnumerator(int pageSize, IExchangeMailFolder folder)
        {
            pPageSize = pageSize;
            pFld = folder;
        }

        // Methods

        private bool LoadPage(int pageNumber)
        {
            // Rethrows on the caller's thread an error left by an earlier prefetch.
            if (asyncEx != null)
                throw asyncEx;

            // A page size of 0 or less means a single page holding everything, so any later page
            // is the end.
            if (pPageSize <= 0 && pageNumber > 0)
                return false;

            // With nothing prefetched yet, the fetch starts here. Otherwise the Join below waits
            // for the prefetch already running.
            if (pAsyncValues == null)
            {
                pageLoadThread = new Thread(GetNextpageAsync);
                pageLoadThread.Start();
            }

            pageLoadThread.Join();

            if (asyncEx != null)
                throw asyncEx;

            // An empty page ends the enumeration. A 416 response also lands here, because the
            // worker sets an empty list before fetching and does not replace it on that error.
            if (pAsyncValues == null || pAsyncValues.Count == 0)
                return false;

            // pPageNumber must be set before the next prefetch starts, because the worker requests
            // pPageNumber + 1.
            pPageNumber = pageNumber;
            pValues = pAsyncValues;
            GC.Collect();

            pIndex = 0;

            if (pPageSize <= 0)
                return true;

            pageLoadThread = new Thread(GetNextpageAsync);
            pageLoadThread.Start();

            return true;
        }

        #region Interface IEnumerator
        public object Current
        {
            get 
            { return pValues[pIndex]; }
        }

		public void Dispose()
		{
			if (pValues != null) pValues.Clear();
		}

        public bool MoveNext()
        {
			if (pValues == null)
					return LoadPage(0);
			pIndex++;
			// For example, with a page size of 2: indices 0 and 1 are served from pValues, then
			// index 2 equals Count and triggers LoadPage(1), which resets pIndex to 0.
			return pIndex == pValues.Count ? LoadPage(pPageNumber + 1) : true;
		}

        public void Reset()
        {
            pPageNumber = -1;
            pIndex = -1;
			// Clearing pValues makes the next MoveNext load page 0 again, and a page or error
			// prefetched by the previous enumeration is dropped once its fetch has ended.
			pValues = null;
			if (pageLoadThread != null)
				pageLoadThread.Join();
			pAsyncValues = null;
			asyncEx = null;
		}

		IMailMessageStub IEnumerator<IMailMessageStub>.Current
		{
			get 
			{ return pValues[pIndex]; }
		}
        #endregion

		private void GetNextpageAsync()
		{
			asyncEx = null;
			pAsyncValues = new List<IMailMessageStub>();
			try
			{
				// On the first load pPageNumber is -1, so page 0 is requested.
				pAsyncValues = pFld.GetMessages(pPageNumber + 1, pPageSize);
			}
			catch (WebException webEx)
			{
				// Errors are not thrown on this thread. They are stored as MessageQueueException
				// and rethrown by LoadPage.
				if (webEx.Status != WebExceptionStatus.ProtocolError)
				{
					asyncEx = new MessageQueueException(MSERes.STR_ERR_CANT_RECEIVE_MESSAGES_LIST, webEx);
					TraceLog.Instance.TraceError(TraceSubsystem.RemoteControl, "Error getting next page: " + webEx);
				}
				else
				{
					HttpWebResponse resp = (HttpWebResponse)webEx.Response;
					// A 416 status is the only error treated as "no more pages". It leaves asyncEx
					// null and the list empty.
					if (resp == null || resp.StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable)
					{
						asyncEx = new MessageQueueException(MSERes.STR_ERR_CANT_RECEIVE_MESSAGES_LIST, webEx);
						TraceLog.Instance.TraceError(TraceSubsystem.RemoteControl, "Error getting next page: " + webEx);
					}
				}
			}
			catch (Exception ex)
			{
				asyncEx = new MessageQueueException(MSERes.STR_ERR_CANT_RECEIVE_MESSAGES_LIST, ex);
				TraceLog.Instance.TraceError(TraceSubsystem.RemoteControl, "Error getting next page: " + ex);
			}
		}
    }
}
