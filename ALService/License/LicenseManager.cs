/*
 * Process-wide license state, built once by the static constructor, that wraps the license helper
 * and tracks the set of user SIDs counted against the license. Construction reads the assembly
 * version for the helper, loads saved SIDs from users.dat, and starts a background thread that
 * rechecks the license every 30 seconds and sets or resets the event WaitForLicense blocks on.
 * csObj guards helper calls and csSids guards the SID set and its file. AddUser takes csSids and
 * then csObj through GetLicenseInfo; no shown method takes them the other way round.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using ALService.Infrastructure;

namespace ALService.License
{
    internal class LicenseManager
    {
        public const string ProductRegName = "Account Lockout Examiner";
        public const string ProductCode = "ALE";
        public const string ProductName = "NetWrix Account Lockout Examiner";
        public const int TrialDays = 20;
        private readonly NetWrixLib.LicenseHelper licenseHelper;
        private readonly object csObj = new object();
        /// <summary>
        /// SIDs counted as active users; reported as ActiveUsers and persisted to users.dat.
        /// </summary>
        internal HashSet<string> sids = new HashSet<string>();
        private object csSids = new object();
        /// <summary>
        /// Starts unsignaled, so WaitForLicense blocks until the update loop first finds the
        /// license valid.
        /// </summary>
        private ManualResetEvent licenseIsGood = new ManualResetEvent(false);

        /// <summary>
        /// Version must be set before the helper is created, since its major and minor parts are
        /// passed in. SIDs are loaded before the update thread starts.
        /// </summary>
        private LicenseManager()
        {
            Version = Assembly.GetExecutingAssembly().GetName().Version;

            licenseHelper = new NetWrixLib.LicenseHelper(ProductRegName, ProductName, new[] { ProductCode }, false, true, Version.Major, Version.Minor);
            NetWrixLib.LicenseHelper.m_TrialDays = TrialDays;
            Load();
            new Thread(LicenseStatusUpdateLoop) { IsBackground = true }.Start();
        }

        internal static LicenseManager Instance { get; private set; }

        static LicenseManager()
        {
            Instance = new LicenseManager();
        }

        internal bool CheckLicense()
        {
            // Monitor locks are reentrant, so GetLicenseInfo and EnterLicense can call this while
            // already holding csObj.
            lock (csObj)
                return licenseHelper.CheckLicense();
        }

        private bool IsEvaluate()
        {
            lock (csObj)
                return licenseHelper.IsEval();
        }

        private int DaysLeft()
        {
            lock (csObj)
                return licenseHelper.GetDaysLeft();
        }

        private string Name
        {
            get { return licenseHelper.licenseName; }
        }

        private string Count
        {
            get { return licenseHelper.licenseCount; }
        }

        private string Code
        {
            get { return licenseHelper.licenseCode; }
        }

        private bool SupportExpires
        {
            get { return licenseHelper.bIsSupportExpire; }
        }

        /// <summary>
        /// SIDs are recorded only under a valid, non-evaluation license. The file is rewritten only
        /// when the set grew: with three SIDs stored, adding one already present leaves the count
        /// at three and skips Save.
        /// </summary>
        internal void AddUser(string sid)
        {
            lock (csSids)
            {
                LicenseInfo info = GetLicenseInfo();
                if (!info.IsLicenseOk || info.IsEval)
                    return;

                int oldCount = sids.Count;
                sids.Add(sid);
                int newCount = sids.Count;
                if (newCount > oldCount)
                    Save();
            }
        }

        internal bool EnterLicense(string name, string count, string code)
        {
            lock (csObj)
            {
                licenseHelper.SaveLicenseCode("", name, count, code);

                // True only when the check passes and the license is not an evaluation one.
                return CheckLicense() && !licenseHelper.IsEval();
            }
        }

        internal LicenseInfo GetLicenseInfo()
        {
            lock (csObj)
            {
                int maxSIDs = 0;

                bool checkResult = CheckLicense();

                // A failed parse sets maxSIDs to 0, so a missing or non-numeric count is reported
                // as 0.
                int.TryParse(Count, out maxSIDs);


                return new LicenseInfo(checkResult, IsEvaluate(), DaysLeft(), TrialDays,
                                       Name, Code, maxSIDs, sids.Count, SupportExpires);
            }
        }

        internal List<string> Sids
        {
            get
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                lock (csSids) return sids.ToList();
            }
        }

        internal void Save()
        {
            lock (csSids)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(HashSet<string>));

                    // Paths are relative to the current directory. The set is written to the
                    // temporary file first and then moved over users.dat, so a failure while
                    // writing leaves the previous file in place.
                    string fileTempName = @"~users.dat";
                    string fileName = @"users.dat";

                    using (Stream fileStream = File.Open(fileTempName, FileMode.Create))
                        serializer.WriteObject(fileStream, sids);

                    if (File.Exists(fileName))
                        File.Delete(fileName);

                    File.Move(fileTempName, fileName);
                }
                catch (System.Exception e)
                {
                    // Errors are logged as warnings and not rethrown, so a failed save does not
                    // stop AddUser.
                    TraceLog.Instance.TraceWarning(TraceSubsystem.License, e);
                }
            }
        }

        internal void Load()
        {
            lock (csSids)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof(HashSet<string>));

                    // With no file the set keeps its current contents, empty at startup. A read
                    // failure is logged and the old set kept.
                    if (!File.Exists(@"users.dat"))
                        return;

                    using (Stream fileStream = File.Open(@"users.dat", FileMode.Open))
                        sids = (HashSet<string>)serializer.ReadObject(fileStream);
                }
                catch (System.Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.License, e);
                }
            }
        }

        public void WaitForLicense()
        {
            // Blocks with no timeout for as long as the license stays invalid.
            licenseIsGood.WaitOne();
        }

        private Version Version { get; set; }

        private void LicenseStatusUpdateLoop()
        {
            // Starting true means a first success logs nothing. After that, messages appear only
            // on a change: ok, ok, fail (logged), fail (silent), ok (logged).
            bool isStatePrinted = true;
            while (true)
            {
                if (GetLicenseInfo().IsLicenseOk)
                {
                    if (!isStatePrinted)
                        TraceLog.Instance.TraceInformation(TraceSubsystem.License, "License checking - success. Continue working...");

                    isStatePrinted = true;

                    licenseIsGood.Set();
                }
                else
                {
                    if (isStatePrinted)
                        TraceLog.Instance.TraceInformation(TraceSubsystem.License, "License checking - failure. Freezing...");

                    isStatePrinted = false;

                    licenseIsGood.Reset();
                }

                // A change in license state can take up to 30 seconds to reach the event.
                Thread.Sleep(30000);
            }
        }
    }
}
