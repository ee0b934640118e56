// Stand-in for the BlazorFrame library (not served): options and events of the frame.
namespace BlazorFrame.Models;

public class NavigationEvent
{
    public string Url { get; set; } = string.Empty;
    public string Pathname { get; set; } = string.Empty;
}

// Taken as given; the stand-in leaves the policy to the framed page.
public class CspOptions
{
    public List<string> ScriptSrc { get; set; } = [];
    public List<string> StyleSrc { get; set; } = [];
    public List<string> ImgSrc { get; set; } = [];
    public List<string> ConnectSrc { get; set; } = [];
    public List<string> FontSrc { get; set; } = [];
    public List<string> FrameSrc { get; set; } = [];
}

// Taken as given; the stand-in keeps the frame at its Height.
public class ResizeOptions
{
    public static ResizeOptions Default { get; } = new();
}
