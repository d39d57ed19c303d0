using System.Collections.Generic;

namespace DataModel
{
    /// <summary>
    /// The comments dictionary: texts kept by type in the comments table.
    /// </summary>
    public static class Comment
    {
        /// <summary>
        /// Stored in the type column as its number.
        /// </summary>
        public enum Type { Visit = 1, RNVisit = 2, Report = 3 }

        public static readonly Dictionary<Type, string> Types = new Dictionary<Type, string>
        {
            { Type.Visit, "PCS visit" },
            { Type.RNVisit, "RN visit" },
            { Type.Report, "Report" },
        };

        /// <summary>
        /// The table as CommentsForm edits it: the type is set from the form's filter, not shown.
        /// </summary>
        public static readonly TableFormat Format = new TableFormat("comments",
            new TableFormat.Column("type", null), new TableFormat.Column("text", "Comment"));
    }
}
