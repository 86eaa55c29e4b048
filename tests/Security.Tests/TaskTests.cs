extern alias service;

using System.Collections.Generic;
using Xunit;
using service::ALService.Contracts;
using service::ALService.Entities;

namespace Security.Tests
{
    public class TaskTests
    {
        class Recorder : SubscribableCollection<object, string>
        {
            public readonly List<string> Modified = new List<string>();

            protected override void RaiseOnElementModified(string element)
            {
                Modified.Add(element);
            }
        }

        // 5. Account list: a replaced element reaches the subscribers as it now is.
        [Fact]
        public void ReplacedElementIsSentAsModifiedInItsNewState()
        {
            var collection = new Recorder { "old" };
            collection[0] = "new";
            Assert.Equal(new[] { "new" }, collection.Modified);
        }

        // 14. Web facade: a target never investigated has no investigation result.
        [Fact]
        public void InvestigationResultOfATargetNeverInvestigatedIsNull()
        {
            Assert.Null(new ALWebFacade().GetInvestigationResult("S-1-5-21-1000-2000-3000-1199"));
        }
    }
}
