namespace RegDoc
{
    /// <summary>
    /// A document file attached to a record.
    /// </summary>
    public class SecuredDocRecord : CMN.DBItem<SecuredDocRecord>
    {
    }
}
