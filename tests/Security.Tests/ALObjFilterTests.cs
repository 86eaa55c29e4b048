using System.Linq;
using ALObjFilter;
using Xunit;

namespace Security.Tests
{
    public class ALObjFilterTests
    {
        class Account : IALObj
        {
            public string Sid { get; set; }
            public bool? IsLockedOut { get; set; }
        }

        class Provider : ALObjDataProvider<Account>
        {
            protected override Account ObjectBySid(string sid) { return this.FirstOrDefault(x => x.Sid == sid); }
            protected override Account CastToData(IALObj obj) { return new Account { Sid = obj.Sid, IsLockedOut = obj.IsLockedOut }; }
            protected override IALObj CastFromData(Account obj) { return obj; }
            protected override void ModifyObject(Account target, Account source) { if (target != null) target.IsLockedOut = source.IsLockedOut; }
        }

        static string[] Shown(Provider p) { return p.Select(x => x.Sid).ToArray(); }

        [Fact]
        public void ViewsFollowAddModifyAndRemove()
        {
            var p = new Provider();
            p.ChangeCollection(ChangeTypes.Add, new Account { Sid = "S-1-5-21-1", IsLockedOut = true });
            p.ChangeCollection(ChangeTypes.Add, new Account { Sid = "S-1-5-21-2", IsLockedOut = false });
            p.ChangeCollection(ChangeTypes.Add, new Account { Sid = "S-1-5-21-3", IsLockedOut = null });
            Assert.Equal(new[] { "S-1-5-21-1", "S-1-5-21-2", "S-1-5-21-3" }, Shown(p));

            p.SwitchCollectionToLockedObjs();
            Assert.Equal(new[] { "S-1-5-21-1" }, Shown(p));

            // The shown view follows a change of state while it is shown; Sids match ignoring case.
            p.ChangeCollection(ChangeTypes.Add, new Account { Sid = "s-1-5-21-2", IsLockedOut = true });
            Assert.Equal(new[] { "S-1-5-21-1", "s-1-5-21-2" }, Shown(p));
            p.ChangeCollection(ChangeTypes.Modify, new Account { Sid = "S-1-5-21-1", IsLockedOut = false });
            Assert.Equal(new[] { "s-1-5-21-2" }, Shown(p));

            p.SwitchCollectionToNotLockedObjs();
            Assert.Equal(new[] { "S-1-5-21-3", "S-1-5-21-1" }, Shown(p));
            // A Modify that moves an account into the shown set shows it.
            p.ChangeCollection(ChangeTypes.Modify, new Account { Sid = "S-1-5-21-2", IsLockedOut = false });
            Assert.Equal(new[] { "S-1-5-21-3", "S-1-5-21-1", "S-1-5-21-2" }, Shown(p));
            Assert.Equal(0, p.LockedCount);
            Assert.Equal(3, p.TotalCount);

            p.ChangeCollection(ChangeTypes.Remove, new Account { Sid = "S-1-5-21-3" });
            Assert.Equal(new[] { "S-1-5-21-1", "S-1-5-21-2" }, Shown(p));

            p.SwitchCollectionToEmpty();
            Assert.Empty(p);
            p.SwitchCollectionToAllObjs();
            Assert.Equal(2, p.Count);
        }
    }
}
