// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: a workflow definition's identity.
namespace System.Activities
{
  // "Name; Version=1.0.0.0; Package=Pkg" (Version and Package optional).
  public class WorkflowIdentity
  {
    /// <summary>
    /// Equality here is by reference, as this stub does not override Equals; the framework's
    /// WorkflowIdentity compares name, version and package.
    /// </summary>
    public WorkflowIdentity(string name, Version version, string package)
    {
      Name = name; Version = version; Package = package;
    }

    public string Name { get; set; }
    public Version Version { get; set; }
    public string Package { get; set; }

    public static bool TryParse(string identity, out WorkflowIdentity result)
    {
      result = null;
      if (identity == null) return false;
      var parts = identity.Split(';');
      var r = new WorkflowIdentity(parts[0].Trim(), null, null);
      for (var i = 1; i < parts.Length; i++)
      {
        var kv = parts[i].Split(new[] { '=' }, 2);
        if (kv.Length != 2) return false;
        var key = kv[0].Trim();
        var value = kv[1].Trim();
        Version v;
        if (key == "Version" && Version.TryParse(value, out v)) r.Version = v;
        else if (key == "Package") r.Package = value;
        else return false;
      }
      result = r;
      return true;
    }

    public override string ToString()
    {
      return Name + (Version != null ? "; Version=" + Version : "") + (string.IsNullOrEmpty(Package) ? "" : "; Package=" + Package);
    }
  }
}
