namespace Ixletor.Shared.Models;

public class Entry
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class ActionResponse
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Result of deleting a client: on success the addresses that related only to it (id, name).
/// </summary>
public class DeleteSeniorResponse : ActionResponse
{
    public Dictionary<int, string> BpersonIdsToDelete { get; set; } = [];
}
