using System.Text.Json.Serialization;

namespace Ixletor.Shared.Models;

/// <summary>
/// Raises Changed when a value the user sets changes; CopyFrom/SetValuesWithNoEventTrigger take
/// values over without raising it.
/// </summary>
public abstract class FilterBase
{
    public event EventHandler? Changed;

    protected void Set<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        OnChanged();
    }

    protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
}

/// <summary>A text filter (a LIKE pattern), used when Active.</summary>
public class TextFilter : FilterBase
{
    bool _active;
    string? _value;

    public bool Active { get => _active; set => Set(ref _active, value); }
    public string? Value { get => _value; set => Set(ref _value, value); }

    public void CopyFrom(TextFilter other) => (_active, _value) = (other.Active, other.Value);
}

/// <summary>A filter choosing one of the Options, used when Active.</summary>
public class SelectFilter : FilterBase
{
    bool _active;
    string? _selectedItem;

    public bool Active { get => _active; set => Set(ref _active, value); }
    public string? SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }
    public string[] Options { get; set; } = [];

    public void CopyFrom(SelectFilter other) =>
        (_active, _selectedItem, Options) = (other.Active, other.SelectedItem, other.Options);
}

/// <summary>Filters of the address list; Changed is raised when any of them changes.</summary>
[JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
public class AddressFilters : FilterBase
{
    bool _ohBezug, _filterBezugActive, _filterBezugImHaus, _filterBezugStation;
    string? _bezugValue;

    public AddressFilters()
    {
        foreach (FilterBase item in new FilterBase[] { Gruppe, Anrede, Nachname, Vorname, Ort, Beziehung })
            item.Changed += (_, _) => OnChanged();
    }

    public SelectFilter Gruppe { get; } = new();
    public TextFilter Anrede { get; } = new();
    public TextFilter Nachname { get; } = new();
    public TextFilter Vorname { get; } = new();
    public TextFilter Ort { get; } = new();
    public SelectFilter Beziehung { get; } = new();

    /// <summary>Only addresses that relate to no client.</summary>
    public bool OhBezug { get => _ohBezug; set => Set(ref _ohBezug, value); }

    /// <summary>Only addresses related to the client (id in BezugValue), to those in the house or in a station.</summary>
    public bool FilterBezugActive { get => _filterBezugActive; set => Set(ref _filterBezugActive, value); }
    public bool FilterBezugImHaus { get => _filterBezugImHaus; set => Set(ref _filterBezugImHaus, value); }
    public bool FilterBezugStation { get => _filterBezugStation; set => Set(ref _filterBezugStation, value); }
    public string? BezugValue { get => _bezugValue; set => Set(ref _bezugValue, value); }

    public string[] StationOptions { get; set; } = [];
    public Entry[] SeniorsOptions { get; set; } = [];

    public void SetValuesWithNoEventTrigger(AddressFilters other)
    {
        Gruppe.CopyFrom(other.Gruppe);
        Anrede.CopyFrom(other.Anrede);
        Nachname.CopyFrom(other.Nachname);
        Vorname.CopyFrom(other.Vorname);
        Ort.CopyFrom(other.Ort);
        Beziehung.CopyFrom(other.Beziehung);
        (_ohBezug, _filterBezugActive, _filterBezugImHaus, _filterBezugStation, _bezugValue) =
            (other.OhBezug, other.FilterBezugActive, other.FilterBezugImHaus, other.FilterBezugStation, other.BezugValue);
        (StationOptions, SeniorsOptions) = (other.StationOptions, other.SeniorsOptions);
    }
}

/// <summary>Filters of the client list; Changed is raised when any of them changes.</summary>
[JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
public class SeniorFilters : FilterBase
{
    public SeniorFilters()
    {
        foreach (FilterBase item in new FilterBase[] { Nachname, Vorname, Station })
            item.Changed += (_, _) => OnChanged();
    }

    public TextFilter Nachname { get; } = new();
    public TextFilter Vorname { get; } = new();

    /// <summary>Only clients with a booking in the chosen station today.</summary>
    public SelectFilter Station { get; } = new();

    public void SetValuesWithNoEventTrigger(SeniorFilters other)
    {
        Nachname.CopyFrom(other.Nachname);
        Vorname.CopyFrom(other.Vorname);
        Station.CopyFrom(other.Station);
    }
}
