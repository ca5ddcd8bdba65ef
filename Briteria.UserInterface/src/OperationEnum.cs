namespace Briteria.UserInterface
{
    /// <summary>
    /// Member order sets the values, starting with FileAdd at 0.
    /// </summary>
    public enum OperationEnum
    {
        FileAdd,
        FileOpen,
        FileRemove,
        DbReferenceAdd,
        DbReferenceRemove,
        HyperlinkAdd,
        HyperlinkEdit,
        HyperlinkGotoChild
    }
}
