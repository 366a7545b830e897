// Stand-in for the resources that System.Data.Entity embeds and Debian's Mono build of it lacks (its manifest
// resource table is empty): the XSDs it validates models against and the SqlClient provider manifest.
// Register() answers the AppDomain's ResourceResolve event for those names with this assembly.
using System;

namespace EntityResources
{
  public static class EntityResources
  {
    static bool registered;

    public static void Register()
    {
      lock (typeof(EntityResources))
      {
        if (registered) return;
        registered = true;
        var self = typeof(EntityResources).Assembly;
        AppDomain.CurrentDomain.ResourceResolve += (sender, e) => self.GetManifestResourceInfo(e.Name) != null ? self : null;
      }
    }
  }
}
