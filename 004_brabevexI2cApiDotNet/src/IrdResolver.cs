/*
 * Resolves XML external entities. Any URI whose text contains "ird.dtd" gets the assembly's
 * embedded "ird.dtd" resource stream, and every other URI goes to the standard XmlUrlResolver.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Resources;

namespace brabevex.I2cApi.DotNet
{
  internal sealed class IrdResolver : XmlUrlResolver
  {
    public override object GetEntity(Uri uri, string role, Type type)
    {
      if (uri.ToString().IndexOf("ird.dtd") == -1)
        return base.GetEntity(uri, role, type);

      Assembly assembly = Assembly.GetExecutingAssembly();
      return assembly.GetManifestResourceStream("ird.dtd");
    }
  }
}
