/*
 * Turns a device type and variant into media identifiers. GetImageName builds a short image name,
 * and GetBlobName picks a media packet folder path. In both switches the guarded cases are tested
 * first, and the final arm catches every other input.
 */
namespace Robotics.ConsumerProgramming.Helpers
{
    public class MediaHelper
    {
        /// <summary>
        /// For example, (4, 1) gives "4.1", (10, 0) and (10, 1) give "10.1", and (36, 1) gives
        /// "37". Other pairs, such as (4, 2) or (36, 0), fall through to the plain type number "4"
        /// or "36".
        /// </summary>
        public static string GetImageName(int deviceType, int deviceVariant)
        {
            return deviceType switch
            {
                4 when deviceVariant == 1 => $"{deviceType}.{deviceVariant}",
                10 when deviceVariant == 0 || deviceVariant == 1 => $"{deviceType}.1",
                36 when deviceVariant == 1 => "37",
                _ => deviceType.ToString()
            };
        }

        /// <summary>
        /// A null variant matches none of the is-patterns, so types 4 and 10 return null when no
        /// variant is given. The other listed types ignore the variant entirely, and any unlisted
        /// type, such as 28, also returns null. Callers must therefore handle a null result. For
        /// example, type 29 returns the folder named in P005's comment.
        /// </summary>
        public static string GetBlobName(uint deviceType, uint? deviceVariant)
        {
            return deviceType switch
            {
                4 when deviceVariant is 0 or 2 or 3 => "MediaPackets/Belbevex_R38Li_R40Li_R45Li_R50Li/",

                4 when deviceVariant is 1 => "MediaPackets/Meltedor_1200R/",

                10 when deviceVariant is 0 or 1 => "MediaPackets/Belbevex_R70Li_R80Li/",

                10 when deviceVariant is 2 or 3 or 4 => "MediaPackets/DordeRen_RobR/",

                13 => "MediaPackets/Belbevex_R100LiC/",

                14 => "MediaPackets/Belbevex_P0.1/",

                18 => "MediaPackets/Belbevex_P0.2/",

                22 => "MediaPackets/DordeRen_RobS/",

                25 => "MediaPackets/Meltedor_EasiLife/",

                29 => "MediaPackets/Belbevex_P0.05/",

                30 => "MediaPackets/Meltedor_EasiLifeGo/",

                34 or 35 => "MediaPackets/Belbevex_P14.1/",

                36 => "MediaPackets/Meltedor_P14.1/",

                37 => "MediaPackets/Meltedor_P14.2/",

                38 => "MediaPackets/Belbevex_P14.2E/",

                43 => "MediaPackets/Belbevex_P0.05GA/",

                _ => null
            };
        }
    }
}
