namespace TadbirTaxService.Models.Intamedia;

/// <summary>
/// A city of the tax-invoice service, by its code and name.
/// </summary>
public class IntamediaCity
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";

    /// <summary>
    /// Common cities, in which the import finds one by code.
    /// </summary>
    public static readonly IntamediaCity[] Cities =
    {
        new() { Code = "11", Name = "تهران" },
        new() { Code = "31", Name = "اصفهان" },
        new() { Code = "51", Name = "مشهد" },
        new() { Code = "71", Name = "شیراز" },
        new() { Code = "41", Name = "تبریز" },
        new() { Code = "61", Name = "اهواز" },
    };
}
