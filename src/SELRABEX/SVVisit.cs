namespace SELRABEX
{
    /// <summary>
    /// A supervisory visit form; Client.Init names its tables.
    /// </summary>
    public class SVVisit
    {
        public static string DBTable;

        public class DField
        {
            public static string DBTable;
        }

        public class SField
        {
            public static string DBTable;
        }
    }
}
