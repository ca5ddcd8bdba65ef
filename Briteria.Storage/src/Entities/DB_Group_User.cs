/*
 * Maps the Group_User SQLite table, pairing a group id with a user id under a string key.
 */
using SQLite;

namespace Briteria.Storage.Entities
{
	[Table("Group_User")]
	public class DB_Group_User
	{
		[PrimaryKey]
        public string Group_User_Id { get; set; }

        public int GroupId { get; set; }

        public int UserId { get; set; }
	}
}
