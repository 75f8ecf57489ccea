/*
 * Freezes every public static RequestDefinition field of the given type, so these predefined
 * requests can only be changed through clones; null fields are skipped.
 */
using System.Linq;
using System.Reflection;

namespace GarroTia.Communication.Protocols
{
    static class FreezeUtil
    {
        public static void FreezeRequestDefinitions(System.Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(RequestDefinition).IsAssignableFrom(f.FieldType)))
            {
                (field.GetValue(null) as RequestDefinition)?.Freeze();
            }
        }
    }
}
