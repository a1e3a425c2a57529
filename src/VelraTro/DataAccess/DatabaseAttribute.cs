using System;

namespace VelraTro.DataAccess
{
    /// <summary>
    /// Names the database that a helper class talks to.
    /// </summary>
    public class DatabaseAttribute : Attribute
    {
        public DatabaseAttribute(DatabaseType type)
            => Type = type;

        public DatabaseType Type { get; }
    }
}
