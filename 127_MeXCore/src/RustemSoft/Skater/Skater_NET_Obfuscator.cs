/*
 * Attribute for assemblies and classes carrying one public string field.
 */
using System;

namespace RustemSoft.Skater
{
  [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
  public class Skater_NET_Obfuscator : Attribute
  {
    public string m_Flags;
  }
}
