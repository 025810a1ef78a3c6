/*
 * Lists the module types, each tagged with a Description text.
 */
namespace VeldaTro
{
  using System.ComponentModel;

  public enum EModuleType
  {
    [Description("U4154")]
    Nemo,
    [Description("1685x")]
    Grizzly
  }
}
