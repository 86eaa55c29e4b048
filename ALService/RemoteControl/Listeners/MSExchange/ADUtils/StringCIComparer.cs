/*
 * Compares strings ignoring case under current-culture rules, with null ordered before any string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
    public class StringCIComparer: IComparer<String>
    {
        public int Compare(string x, string y)
        {
            return string.Compare(x, y, ignoreCase: true);
        }
    }
}
