namespace Ixletor.Shared.Models;

/// <summary>
/// What a selection in the shell refers to; the aliases name the same value.
/// </summary>
public enum SelectionType
{
    Senior = 1,
    Adresse = 2,
    Pfleger = 3,
    Client = Senior,
    SeniorId = Senior,
    Address = Adresse,
    AddressId = Adresse,
}
