using System.Drawing;
using System.IO;

/// <summary>
/// The employees' photos, kept in personal.emp_pictures.
/// </summary>
public static class EmpPicture
{
    /// <summary>
    /// The employee's photo, or null when there is none.
    /// </summary>
    public static Image Get(uint employeeId)
    {
        foreach (byte[] data in KDC.Persistence.Rows.Read(DBUtils.OpenConnection, "select picture from personal.emp_pictures where employee = @p0",
            r => (byte[])r["picture"], employeeId))
        {
            // A copy, so the image does not need its stream kept open.
            using (Image image = Image.FromStream(new MemoryStream(data)))
                return new Bitmap(image);
        }
        return null;
    }
}
