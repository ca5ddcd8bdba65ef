/*
 * Holds one session's user identity and profile ids, with a guest check and a shared default
 * instance.
 */
namespace Briteria.Common
{
    /// <summary>
    /// For storing of current session's user settings
    /// </summary>
    public class UserSettings
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int AttachmentId { get; set; }
        public int UserProfileId { get; set; }

        /// <summary>
        /// True only when UserProfileId is 5; a new instance has 0, so it is not a guest.
        /// </summary>
        public bool IsGuest => UserProfileId == 5;

        public static readonly UserSettings Emtpy = new UserSettings();
    }
}
