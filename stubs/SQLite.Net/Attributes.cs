// Stands in for SQLite.Net-PCL's SQLite.Net.Attributes (PrimaryKey, AutoIncrement), which no registry serves.
// sqlite-net-pcl does not read these; SQLite.Net.SQLiteConnection maps them onto its table creation.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}
