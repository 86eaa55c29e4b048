using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange
{
    public class ConfServeResult
    {
        public List<string> Configured;
        public List<string> UnConfigured;

        public ConfServeResult()
        {
            Configured = new List<string>();
            UnConfigured = new List<string>();
        }

        /// <summary>
        /// A null list counts as zero items, so the result is empty only when both lists are null
        /// or empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                int count = 0;
                if (Configured != null)
                {
                    count = Configured.Count;
                }
                if (UnConfigured != null)
                {
                    count += UnConfigured.Count;
                }

                return count == 0;
            }
        }
    }
}
