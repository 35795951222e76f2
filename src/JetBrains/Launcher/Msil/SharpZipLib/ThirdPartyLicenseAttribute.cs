/*
 * Assembly-level attribute naming a third-party product and license text; its constructor stores
 * neither argument.
 */
using System;

namespace JetBrains.Launcher.Msil.SharpZipLib
{
  // For documentation. Doesn't export anything.
  [AttributeUsage(AttributeTargets.Assembly)]
  internal class ThirdPartyLicenseAttribute : Attribute
  {
    public ThirdPartyLicenseAttribute(string product, string text) {}
  }
}
