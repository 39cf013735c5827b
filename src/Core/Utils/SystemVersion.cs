using System;
using System.Reflection;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// Describes the platform the program runs on, e.g. "Unix 5.15.0.0, Mono 6.12.0.200, 64-bit".
  /// </summary>
  public static class SystemVersion
  {
    public static string Description
    {
      get
      {
        Type mono = Type.GetType("Mono.Runtime");
        string runtime = mono != null
          ? "Mono " + mono.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)
          : ".NET " + Environment.Version;
        return string.Format("{0}, {1}, {2}-bit", Environment.OSVersion.VersionString, runtime, IntPtr.Size * 8);
      }
    }
  }
}
