/*
 * Treats two ALObjData values as equal when their Sid values match; a null Sid hashes to zero.
 */
using System;
using System.Collections.Generic;
using ALTool.ALService;

namespace ALTool
{
	internal class ALObjBySidComparer : IEqualityComparer<ALObjData>
	{
		public bool Equals(ALObjData x, ALObjData y)
		{
			return x.Sid.Equals(y.Sid);
		}

		public int GetHashCode(ALObjData obj)
		{
			return obj.Sid != null ? obj.Sid.GetHashCode() : 0;
		}
	}
}
