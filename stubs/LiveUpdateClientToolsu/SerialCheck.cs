// Stand-in for the maker's serial-number check, which is not available: it accepts no serial,
// so the trial and Pro checks stay in force.
namespace Avanquest.Tools
{
    public static class SerialCheck
    {
        /// <summary>Whether serial is a valid serial of the product serialId, with the licence's
        /// custom flags (0x1 Pro, 0x10000 trial without personal photos): never.</summary>
        public static bool IsValid(string serialId, string serial, out uint custom)
        {
            custom = 0;
            return false;
        }
    }
}
