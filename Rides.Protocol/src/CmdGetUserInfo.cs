/*
 * Request naming a user by id in a public field, answered with a User.
 */
using System;

namespace rides.protocol
{
    [Serializable]
    public class CmdGetUserInfo : CmdBase
    {
        public int UserId;
    }

    [Serializable]
    public class ResGetUserInfo : ResBase
    {
        public User User { get; set; }
    }
}
