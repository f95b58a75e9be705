namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A country of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaCountry
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    public static readonly IntamediaCountry[] Countries = Array.Empty<IntamediaCountry>();
}
