/*
 * Defines MonitoredServer equality by name and domain, both ignoring case under the current
 * culture, for hash-based collections and LINQ set operations.
 */
using System;
using System.Collections.Generic;

namespace ALService.Entities.MonitoredServers
{
	public class MonitoredServersComparer : IEqualityComparer<MonitoredServer>
	{
		public Int32 Compare(MonitoredServer x, MonitoredServer y)
		{
			// Any mismatch returns 1, so the value only means equal or unequal and is never an
			// ordering.
			if (String.Compare(x.Name, y.Name, true) != 0 || String.Compare(x.Domain, y.Domain, true) != 0)
				return 1;
			return 0;
		}

		public bool Equals(MonitoredServer x, MonitoredServer y)
		{
			return Compare(x, y) == 0;
		}

		public int GetHashCode(MonitoredServer obj)
		{
			var name = String.IsNullOrEmpty(obj.Name) ? "" : obj.Name;
			var domain = String.IsNullOrEmpty(obj.Domain) ? "" : obj.Domain;
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(name) ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(domain);
		}
	}
}
