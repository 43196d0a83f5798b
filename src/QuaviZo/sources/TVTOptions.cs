using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// The options of the installation, read by the application's start from
    /// &lt;TVToolsPath&gt;\prive\QuaviZoOptions.xml: the kind of database (typeBase: 0 Access mdb,
    /// 1 local sdf, 2 SQL Server) and, for SQL Server, the encrypted connection (sqlName), the
    /// encrypted extra options (sqlOptions) and the table prefix (sqlPrefix).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTOptions
    {
        public int typeBase = 0;
        public string sqlName = "";
        public string sqlOptions = "";
        public string sqlPrefix = "";
    }
}
