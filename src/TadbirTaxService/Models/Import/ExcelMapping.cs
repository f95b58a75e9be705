namespace TadbirTaxService.Models.Import;

/// <summary>
/// A workspace's Excel mapping: which column holds which invoice field, plus import options.
/// </summary>
public class ExcelMapping
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public List<ExcelMappingOption> Options { get; set; } = new();
    public List<ExcelColumnMapping> Mappings { get; set; } = new();

    /// <summary>
    /// The mapping box shows each mapping by its name.
    /// </summary>
    public override string ToString() => Name;
}

public class ExcelMappingOption
{
    public string OptionName { get; set; } = "";
    public string OptionValue { get; set; } = "";
}

/// <summary>
/// Column is a spreadsheet column name such as "A" or "AB"; a non-empty NoExcelValue is used as
/// a constant for every row instead of a cell.
/// </summary>
public class ExcelColumnMapping
{
    public string? Column { get; set; }
    public string? NoExcelValue { get; set; }
    public ImportFieldType Field { get; set; }
}
