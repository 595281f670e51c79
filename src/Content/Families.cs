/*
 * Maps a strain family to the localisation token of its description; any value not listed falls
 * back to the indica token.
 */
using Ragnaroll.Core;

namespace Ragnaroll.Content
{
    internal static class Families
    {
        internal static string DescriptionToken(Family family)
        {
            switch (family)
            {
                case Family.Sativa:    return "$ragnaroll_family_sativa_desc";
                case Family.Ruderalis: return "$ragnaroll_family_ruderalis_desc";
                case Family.Cbd:       return "$ragnaroll_family_cbd_desc";
                default:               return "$ragnaroll_family_indica_desc";
            }
        }
    }
}
