using System;

namespace AlbeZo.data
{
    /// <summary>
    /// Represents a Unix group on an OnTap filer.
    /// </summary>
    public class ElsatraUnixGroup : ElsatraObject
    {
        public long Id { get; private set; }

        /// <summary>
        /// Internal, so groups are created only inside this assembly. The id is fixed for life.
        /// </summary>
        internal ElsatraUnixGroup(String name, long id):base(name)
        {
            Id = id;
        }
    }
}
