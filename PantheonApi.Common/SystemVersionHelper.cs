/*
 * Lists supported system versions as "build|revision" strings; Versions builds a new set on each
 * read, holding "69|40".
 */
using System.Collections.Generic;

namespace PantheonApi.Common
{
    public class SystemVersionHelper
    {
        public static string GetFormattedValue(int build, int revision) => string.Format("{0}|{1}", build, revision);

        public HashSet<string> Versions =>
            new HashSet<string>
            {
                GetFormattedValue(69, 40)
            };
    }
}
