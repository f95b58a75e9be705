namespace TadbirTaxService.Models.Workspace;

/// <summary>
/// A workspace (a company) with its tax information, as the service lists them.
/// </summary>
public class WorkspaceExViewModel
{
    public WorkspaceViewModel Workspace { get; set; } = new();
    public WorkspaceTaxInfo TaxInfo { get; set; } = new();

    /// <summary>
    /// The workspace box shows each workspace by its name.
    /// </summary>
    public override string ToString() => Workspace.Name;
}

public class WorkspaceViewModel
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
}

public class WorkspaceTaxInfo
{
    public string? FactorsNote1 { get; set; }
    public string? TaxMemoryId { get; set; }
}
