/*
 * String constants for nine build categories. Because they are const, their values are copied into
 * each referencing assembly at compile time, so changing one means rebuilding those assemblies.
 */
namespace Interfaces
{
    public static class TCIBuildCategories
    {
        public const string BuildCategory1 = "NB GN SC";
        public const string BuildCategory2 = "RH/RI/ESP GN SC CAT1/2*";
        public const string BuildCategory3 = "NB Cat 1*";
        public const string BuildCategory4 = "NB Cat 2*";
        public const string BuildCategory5 = "NB GN SHD";
        public const string BuildCategory6 = "RH GN SHD";
        public const string BuildCategory7 = "NB SH SC";
        public const string BuildCategory8 = "RH/RI SH SC";
        public const string BuildCategory9 = "NB/RH/RI SH SHD";
    }
}
