/*
 * Display-side user with id, photo attachment id, user name, and first and last name.
 */
namespace Briteria.UIEntities.Entities
{
    public class UserForUI
    {
        public UserForUI() { }
        /// <summary>
        /// Sets all five properties in one call; the empty constructor leaves the ints at 0 and the
        /// strings null.
        /// </summary>
        public UserForUI(int userId, int photoAttId, string userName, string firstName, string lastName)
        {
            UserId = userId;
            PhotoAttId = photoAttId;
            UserName = userName;
            FirstName = firstName;
            LastName = lastName;
        }

        public int UserId { get; set; }
        public int PhotoAttId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
