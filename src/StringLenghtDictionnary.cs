/*
 * Keeps a set of strings grouped by length and stores each one once, ignoring case; Contains
 * searches only the bucket for the string's length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdalia.ArchiveTester.Core
{
    internal sealed class StringLenghtDictionnary : Dictionary<int, List<String>>
    {
        public void Add(string s)
        {
            int lenght = s.Length;
            if (!Keys.Contains(lenght))
            {
                Add(lenght, new List<string> { s });
            }
            else
            {
                List<string> List = this[lenght];
                // Adding "TEMP" and then "Temp" leaves only "TEMP", since the second matches
                // ignoring case.
                if (!List.Contains(s, StringComparer.OrdinalIgnoreCase))
                {
                    List.Add(s);
                }
            }
        }

        public bool Contains(string s)
        {
            int lenght = s.Length;
            // A null string throws at s.Length in both methods.
            return !Keys.Contains(lenght) ? false : this[lenght].Contains(s, StringComparer.OrdinalIgnoreCase);
        }
    }
}
