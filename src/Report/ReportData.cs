/*
 * Holds report styling: a class-name lookup table and a default style, both emptied by Clear.
 */
using System;
using System.Collections.Generic;

namespace Report
{
    public class ReportData
    {
        Dictionary<string, String> classes_ = new Dictionary<string, string>();
        public String DefaultStyle = "";

        public string GetClass(string c)
        {
            // Unknown class names yield an empty string.
            return classes_.ContainsKey(c) ? classes_[c] : "";
        }

        public void Clear()
        {
            classes_.Clear();
            DefaultStyle = "";
        }
    }
}
