// STAND-IN for the maker's licence server client, which cannot be had here. It grants nothing:
// the status is always the demo version and every activation is refused. Only the licence
// request file is real work.
namespace LicenseApi;

public enum ToolVersion
{
    DemoVersion
}

/// <summary>
/// One module asked for in a licence request.
/// </summary>
public class SubscriptionRequestModel
{
    public int ModuleIndex { get; set; }
    public string ModelName { get; set; }
}

public class LicenseController
{
    private const string Unreachable = "The licence server cannot be reached; the licence was not activated.";
    private readonly int toolId;
    private readonly string toolName;

    public LicenseController(int toolId, string toolName)
    {
        this.toolId = toolId;
        this.toolName = toolName;
    }

    public ToolVersion GetLicenceStatus(int days) => ToolVersion.DemoVersion;

    public bool ActivateLicenseByKey(string key, int moduleId, ref string message)
    {
        message = Unreachable;
        return false;
    }

    public bool ActivateLicense(string path, ref string message)
    {
        message = Unreachable;
        return false;
    }

    /// <summary>
    /// Writes a request file on the Desktop naming the tool and each requested module, for the
    /// user to send to the maker.
    /// </summary>
    public void GenerateCustomLicenceRequest(List<SubscriptionRequestModel> modules)
    {
        var lines = new List<string>
        {
            $"Tool: {toolName} ({toolId})",
            $"Machine: {Environment.MachineName}",
            $"Requested: {DateTime.Now:yyyy-MM-dd HH:mm}"
        };
        lines.AddRange(modules.Select(m => $"Module: {m.ModelName} ({m.ModuleIndex})"));
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            $"{toolName} Licence Request.txt");
        File.WriteAllLines(path, lines);
    }
}
