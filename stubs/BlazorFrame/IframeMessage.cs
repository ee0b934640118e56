// Stand-in for the BlazorFrame library (not served): a message posted by the framed page.
namespace BlazorFrame;

public class IframeMessage
{
    public string Origin { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;
    public string? ValidationError { get; set; }
}
