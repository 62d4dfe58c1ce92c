using System.Reflection;

using JalveLor.AlleZo;

namespace JalveLor;

public static class JalveLorBuild
{
    /// <summary>
    /// The dll assembly version is split into 4 parts: 
    /// PART-1: Major, an INTEGER x where x> 0, that indicates the latest generation of products
    /// PART-2: Minor, an INTEGER y where y>0, that indicate the minor change since the latest generation of products
    /// PART-3: Build, YYMMDD, the product was published/freezed/released. This is mostly used to identify the device build version.
    /// PART-4: Revision, INTEGER between 0 and 65535, indicate the revision of the product.
    /// </summary>
    public static ExtendedAssemblyInfo GetAssemblyInfo()
    {
        // Describes the assembly holding AlleZo rather than the caller's assembly.
        return Assembly.GetAssembly(typeof(AlleZo.AlleZo)).GetExtendedAssemblyInfo(useFourNumberVersion: true);
    }
}
