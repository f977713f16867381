namespace Solroren.Search.Helpers;

/// <summary>
/// The ids of the pages visited while indexing the current item, kept per thread.
/// </summary>
public static class ParsedNodes
{
    [ThreadStatic]
    private static HashSet<int>? _nodes;

    public static HashSet<int> GetNodes() => _nodes ??= new HashSet<int>();

    public static void AddNode(int id) => GetNodes().Add(id);

    public static void Reset() => GetNodes().Clear();
}
