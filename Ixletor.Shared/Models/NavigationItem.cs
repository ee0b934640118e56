using System.Text.Json.Serialization;

namespace Ixletor.Shared.Models;

/// <summary>
/// A view of the shell: its name, its area, the route of the framed page (placeholders such as
/// "{SeniorId:int}" take the current selection) and the features it needs (e.g. "list-senior").
/// </summary>
public record NavigationItem(string Name, string Area, string RouteTemplate, string[] Features)
{
    static readonly Dictionary<string, SelectionType> Placeholders = new(StringComparer.OrdinalIgnoreCase)
    {
        ["SeniorId"] = SelectionType.Senior,
        ["PflegerId"] = SelectionType.Pfleger,
        ["AdresseId"] = SelectionType.Adresse,
    };

    [JsonIgnore]
    public SelectionType[] SelectionTypes => Segments(RouteTemplate)
        .Select(Placeholder).OfType<SelectionType>().ToArray();

    /// <summary>
    /// The selections a URL carries when its path ends with this route (an empty placeholder
    /// segment gives null), or null when it does not match.
    /// </summary>
    public Dictionary<SelectionType, object?>? GetSelectionValues(string uri)
    {
        string path = Uri.TryCreate(uri, UriKind.Absolute, out Uri? abs) ? abs.AbsolutePath : uri.Split('?', '#')[0];
        string[] template = Segments(RouteTemplate);
        string[] segments = Segments(path);
        if (segments.Length < template.Length)
            return null;

        segments = segments[^template.Length..];
        Dictionary<SelectionType, object?> result = [];
        for (int i = 0; i < template.Length; i++)
        {
            if (!template[i].StartsWith('{'))
            {
                if (!template[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase))
                    return null;
                continue;
            }
            object? value = null;
            if (segments[i].Length > 0)
            {
                if (!int.TryParse(segments[i], out int id))
                    return null;
                value = id;
            }
            if (Placeholder(template[i]) is SelectionType type)
                result[type] = value;
        }
        return result;
    }

    static string[] Segments(string path) => path.TrimStart('/').Split('/');

    static SelectionType? Placeholder(string segment) =>
        segment.StartsWith('{') && Placeholders.TryGetValue(segment.Trim('{', '}').Split(':')[0], out SelectionType type)
            ? type : null;
}
