// A namespace with no type in it does not exist in metadata: this type puts BLPSecurityUtil in the assembly,
// so that "using BLPSecurityUtil;" resolves in the assemblies that reference it.
namespace BLPSecurityUtil { internal static class NamespaceDoc { } }
