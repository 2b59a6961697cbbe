// Stand-in for the outside library SYNEVELCommon: the per-user registry folder under which the
// settings key sits.
namespace SYNEVELCommon
{
    public static class SYNEVELCommonDefs
    {
        public static string GetSharedComponentsRegistryRoot()
        {
            return @"Software\SubtitleEditor\";
        }
    }
}
