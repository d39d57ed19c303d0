using System.Drawing;

/// <summary>
/// The program's display settings.
/// </summary>
public static class Global
{
    public static Settings Config { get; } = new Settings();

    /// <summary>
    /// The fore and back colours of a visit by its status.
    /// </summary>
    public class Settings
    {
        public Color InvalidFColor = Color.White;
        public Color InvalidBGColor = Color.Red;
        public Color PlannedFColor = Color.Black;
        public Color PlannedBGColor = Color.LightYellow;
        public Color VisitedFColor = Color.Black;
        public Color VisitedBGColor = Color.LightGreen;
        public Color BillableFColor = Color.White;
        public Color BillableBGColor = Color.DarkGreen;
        public Color CanceledFColor = Color.Black;
        public Color CanceledBGColor = Color.LightGray;
    }
}
