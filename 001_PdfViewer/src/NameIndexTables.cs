// Holds name index tables.
internal class NameIndexTables
{
    /// <summary>
    /// All four tables are static and so are shared by all code that uses them; this class assigns
    /// none of them.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, int> FirstNameIndex;
    internal static System.Collections.Generic.Dictionary<string, int> ThirdNameIndex;
    internal static System.Collections.Generic.Dictionary<string, int> SecondNameIndex;
    internal static System.Collections.Generic.Dictionary<string, int> FourthNameIndex;
}
