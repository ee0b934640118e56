using pbr = global::Google.Protobuf.Reflection;

namespace Ixletor.Db.XmlQueries;

/// <summary>
/// How the senior list is sorted.
/// </summary>
public enum SeniorSort
{
    /// <summary>
    /// Zero means no sort was chosen.
    /// </summary>
    [pbr::OriginalName("SENIOR_SORT_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("SENIOR_SORT_Name")] Name = 1,
    [pbr::OriginalName("SENIOR_SORT_ZIMMER")] Zimmer = 2,
}
