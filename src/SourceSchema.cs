using System.Collections.Generic;

/// <summary>
/// Names the server's collations by id. The list is learnt from the server when a connection
/// opens, since a schema is made with no connection of its own.
/// </summary>
public abstract class SourceSchema
{
    private static readonly Dictionary<int, string> collations = new Dictionary<int, string>();

    internal static void LearnCollations(IDictionary<int, string> names)
    {
        lock (collations)
        {
            foreach (KeyValuePair<int, string> pair in names)
            {
                collations[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>
    /// An id that no server has named, such as 0 for a column without a collation, gives null.
    /// </summary>
    public string GetCollationName(int collationId)
    {
        lock (collations)
        {
            string name;
            return collations.TryGetValue(collationId, out name) ? name : null;
        }
    }
}
