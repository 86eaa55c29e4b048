using System;

namespace ALService.Infrastructure.OldALEUpdater
{
    /// <summary>
    /// Plain holder of the licence fields read from the registry; the default constructor leaves
    /// every field at its default value.
    /// </summary>
    class LicenseInfo
    {
        #region Members
        public string Name { get; set; }
        public int Count { get; set; }
        public string Product { get; set; }
        public DateTime ExpDate { get; set; }
        public DateTime SupportExpDate { get; set; }
        public string Code { get; set; }
        #endregion 

        public LicenseInfo()
        {
        }

        public LicenseInfo(string name, string product, int count, string code, DateTime expDate, DateTime supExpDate)
        {
            Name = name;
            Product = product;
            Count = count;
            ExpDate = expDate;
            SupportExpDate = supExpDate;
            Code = code;
        }
    }
}
