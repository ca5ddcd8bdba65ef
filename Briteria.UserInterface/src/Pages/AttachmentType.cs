namespace Briteria.UserInterface.Pages
{
    /// <summary>
    /// Media kinds an attachment can be; only Image and Video are defined here.
    /// </summary>
    enum AttachmentType
    {
        Image,
        Video
    }
}
