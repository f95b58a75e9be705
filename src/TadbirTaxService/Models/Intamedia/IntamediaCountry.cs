namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A country of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaCountry
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    /// <summary>
    /// Common countries, in which the import finds one by code.
    /// </summary>
    public static readonly IntamediaCountry[] Countries =
    {
        new() { Code = "IR", Name = "ایران" },
        new() { Code = "IQ", Name = "عراق" },
        new() { Code = "AF", Name = "افغانستان" },
        new() { Code = "TR", Name = "ترکیه" },
        new() { Code = "AE", Name = "امارات متحده عربی" },
        new() { Code = "CN", Name = "چین" },
        new() { Code = "DE", Name = "آلمان" },
    };
}
