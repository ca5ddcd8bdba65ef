/*
 * File content subtypes; None is 0, so it is the default value.
 */
namespace Briteria.UIEntities.Enums
{
    public enum FileSubContentType
    {
        None,
        Pdf, 
        Doc, 
        Excel,
        Html,
        Generic,
    }
}
