// Stand-in for the maker's SyncCore library. The program only imports the namespace and uses none of
// its types, so it holds one placeholder type that makes the namespace exist.

namespace SyncCore
{
    /// <summary>Placeholder: the program uses no SyncCore type.</summary>
    public static class SyncCoreMarker
    {
    }
}
