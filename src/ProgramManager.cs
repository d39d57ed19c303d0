/// <summary>
/// The agency's programs by the id Client.Program gives.
/// </summary>
public static class ProgramManager
{
    /// <summary>
    /// The program's name, its alias when it has none; "" for an unknown program.
    /// </summary>
    public static string ProgramFullName(uint programDbId)
    {
        Billing.MedicaidProvider p = Billing.MedicaidProvider.FindByDBId(programDbId);
        return p == null ? "" : p.Name != "" ? p.Name : p.Alias;
    }
}
