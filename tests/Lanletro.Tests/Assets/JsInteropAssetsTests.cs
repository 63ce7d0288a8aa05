/*
 * Statically checks that the JS and static assets the C# refers to actually ship. It walks up from
 * the test output folder to the solution root, maps each project's assembly name to its wwwroot,
 * and regex-scans every .cs and .razor file outside tests, bin and obj. The first test resolves
 * the scripts the host page loads and requires each named JS function to be defined in one of
 * them. The second requires every _content path to resolve to an existing file.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Lanletro.Tests.Assets;

/// <summary>
/// Every JS function the C# calls through IJSRuntime must be defined in a script the host page
/// loads, and every static file it names by _content path (ES modules, images) must be shipped.
/// </summary>
public class JsInteropAssetsTests
{
    /// <summary>
    /// Computed once when the type initializes. If the solution file is not found, the thrown
    /// exception surfaces on first use as a type initialization failure.
    /// </summary>
    private static readonly string Root = FindRoot();

    // Browser built-ins called by name; no shipped script defines them.
    private static readonly string[] BuiltIns = ["navigator.", "HTMLInputElement."];

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "Lanletro.slnx"))) dir = dir.Parent;
        return dir?.FullName ?? throw new InvalidOperationException("Lanletro.slnx not found");
    }

    /// <summary>wwwroot of each project, by the assembly name it is served under (_content/NAME/).</summary>
    private static Dictionary<string, string> WebRoots() =>
        Directory.EnumerateFiles(Root, "*.csproj", SearchOption.AllDirectories)
            .Select(p => (Name: XDocument.Load(p).Descendants("AssemblyName").FirstOrDefault()?.Value, Dir: Path.GetDirectoryName(p)!))
            .Where(p => p.Name is not null)
            .ToDictionary(p => p.Name!, p => Path.Combine(p.Dir, "wwwroot"));

    /// <summary>
    /// For example, "_content/Lanletro.X/js/a.js" becomes Lanletro.X's wwwroot plus js/a.js. Null
    /// is returned when the pattern fails or no project has that assembly name.
    /// </summary>
    private static string? ShippedFile(string contentPath)
    {
        var m = Regex.Match(contentPath, @"_content/([^/]+)/(.+)$");
        return m.Success && WebRoots().TryGetValue(m.Groups[1].Value, out var root) ? Path.Combine(root, m.Groups[2].Value) : null;
    }

    private static IEnumerable<string> Sources() =>
        Directory.EnumerateFiles(Root, "*.*", SearchOption.AllDirectories)
            .Where(f => (f.EndsWith(".cs") || f.EndsWith(".razor")) && !Regex.IsMatch(Path.GetRelativePath(Root, f), @"^tests[\\/]|[\\/](bin|obj)[\\/]"))
            .Select(File.ReadAllText);

    [Fact]
    public void Every_invoked_js_function_is_defined_in_a_script_the_host_page_loads()
    {
        var page = File.ReadAllText(Path.Combine(Root, "001_LanletroMenuWpf/src/wwwroot/index.html"));
        // A script path that cannot be resolved is kept as-is, so the next assertion names it as
        // not shipped.
        var scripts = Regex.Matches(page, "<script src=\"(_content/Lanletro\\.[^\"]+)\"")
            .Select(m => ShippedFile(m.Groups[1].Value) ?? m.Groups[1].Value).ToList();
        Assert.All(scripts, s => Assert.True(File.Exists(s), $"the host page loads {s}, which is not shipped"));
        var shipped = scripts.Select(File.ReadAllText).ToList();

        // Matches InvokeAsync or InvokeVoidAsync, with or without a type argument, whose first
        // argument is a string literal containing at least one dot. Undotted names are not
        // checked.
        var invoked = Sources()
            .SelectMany(src => Regex.Matches(src, @"Invoke(?:Void)?Async(?:<[^()]*>)?\(\s*""(\w+(?:\.\w+)+)""").Select(m => m.Groups[1].Value))
            .Where(name => !BuiltIns.Any(name.StartsWith))
            .Distinct().ToList();
        Assert.NotEmpty(invoked);

        var missing = invoked.Where(name =>
        {
            // The name is split at the first dot: "app.focus" gives the object app and the
            // function focus.
            var (obj, fn) = (name[..name.IndexOf('.')], name[(name.IndexOf('.') + 1)..]);
            // Each script must assign window.app and contain the function name followed by an
            // opening parenthesis or a colon. Both checks must pass in the same script.
            return !shipped.Any(js => Regex.IsMatch(js, $@"window\.{obj}\s*=") && Regex.IsMatch(js, $@"\b{fn}\s*[(:]"));
        }).ToList();
        Assert.True(missing.Count == 0, "not defined in a loaded script: " + string.Join(", ", missing));
    }

    [Fact]
    public void Every_static_file_named_by_content_path_is_shipped()
    {
        var named = Sources()
            .SelectMany(src => Regex.Matches(src, @"_content/Lanletro\.[\w.]+/[\w./-]+\.\w+").Select(m => m.Value))
            .Distinct().ToList();
        Assert.NotEmpty(named);
        // A path counts as missing when it cannot be resolved to a project's wwwroot or the
        // resolved file does not exist.
        var missing = named.Where(p => ShippedFile(p) is not { } f || !File.Exists(f)).ToList();
        Assert.True(missing.Count == 0, "not shipped: " + string.Join(", ", missing));
    }
}
