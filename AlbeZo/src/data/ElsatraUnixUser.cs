namespace AlbeZo.data
{
    /// <summary>
    /// Represents a Unix user on an OnTap filer.
    /// </summary>
    public class ElsatraUnixUser : ElsatraObject
    {
        public long UserId { get; private set; }
        public long GroupId { get; private set; }

        /// <summary>
        /// Internal, so only this assembly creates users. Both ids are fixed once built.
        /// </summary>
        internal ElsatraUnixUser(string name, long userId, long groupId):base(name)
        {
            UserId = userId;
            GroupId = groupId;
        }
    }
}
