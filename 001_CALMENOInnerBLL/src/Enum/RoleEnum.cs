/*
 * System role codes without labels. Unknow (0) is the default, codes 18 to 20 are unused, and
 * ProductTest jumps to 21.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.Runtime.CompilerServices;

    public enum RoleEnum
    {
        Unknow = 0,
        System = 1,
        Saler = 2,
        SalerGroup = 3,
        SalerManager = 4,
        Service = 5,
        ServiceGroup = 6,
        ServiceManager = 7,
        Channel = 8,
        ChannelManager = 9,
        KaSaler = 10,
        KaManager = 11,
        Support = 12,
        SupportManager = 13,
        SupperAdmin = 14,
        Finance = 15,
        Promoter = 16,
        Admin = 17,
        ProductTest = 21
    }
}
