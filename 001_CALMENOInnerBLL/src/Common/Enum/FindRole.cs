/*
 * Translates between role enum members and the numeric role ids used for them, and groups roles
 * into servicer types. FindRoleidByRole and FindRoleById are inverse tables kept by hand, so
 * adding a role means adding it to both switches. FindServicerTypeByRoleid turns an id back into a
 * role through FindRoleById before grouping, so an id missing from that table always lands in
 * Other.
 */
using System;

namespace CALMENO.InnerBLL.Enum
{
    public class FindRole
    {
        /// <summary>
        /// 根据角色获取角色id
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static long FindRoleidByRole(RoleEnum role)
        {
            // A role with no case, such as Unknow, falls through the switch and returns 0, which
            // no case in FindRoleById maps back to a role.
            long roleid = 0;
            // The ids are not contiguous: 4, 7, 11, 12, 14, 18, 19, 23 to 25, 28 and 29 have no
            // role here.
            switch (role)
            {
                case RoleEnum.SupperAdmin:
                    roleid = 1; break;
                case RoleEnum.Saler:
                    roleid = 2; break;
                case RoleEnum.Service:
                    roleid = 3; break;
                case RoleEnum.Admin:
                    roleid = 5; break;
                case RoleEnum.SalerManager:
                    roleid = 6; break;
                case RoleEnum.SalerGroup:
                    roleid = 8; break;
                case RoleEnum.System:
                    roleid = 9; break;
                case RoleEnum.ChannelManager:
                    roleid = 10; break;
                case RoleEnum.Finance:
                    roleid = 13; break;
                case RoleEnum.ServiceManager:
                    roleid = 15; break;
                case RoleEnum.Promoter:
                    roleid = 16; break;
                case RoleEnum.Channel:
                    roleid = 17; break;
                case RoleEnum.Support:
                    roleid = 20; break;
                case RoleEnum.ProductTest:
                    roleid = 21; break;
                case RoleEnum.KaManager:
                    roleid = 22; break;
                case RoleEnum.KaSaler:
                    roleid = 26; break;
                case RoleEnum.SupportManager:
                    roleid = 27; break;
                case RoleEnum.ServiceGroup:
                    roleid = 30; break;
            }
            return roleid;
        }
        /// <summary>
        /// 根据角色编号寻找角色
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public static RoleEnum FindRoleById(long roleid)
        {
            // Defaults to Unknow, so an id with no case, for example 4 or 0, returns Unknow rather
            // than throwing.
            RoleEnum roleEnum = RoleEnum.Unknow;
            // Each case must mirror a case in FindRoleidByRole; for example 22 gives KaManager
            // here and KaManager gives 22 there.
            switch (roleid)
            {
                case 1:
                    roleEnum = RoleEnum.SupperAdmin;
                    break;
                case 2:
                    roleEnum = RoleEnum.Saler;
                    break;
                case 3:
                    roleEnum = RoleEnum.Service;
                    break;
                case 5:
                    roleEnum = RoleEnum.Admin;
                    break;
                case 6:
                    roleEnum = RoleEnum.SalerManager;
                    break;
                case 8:
                    roleEnum = RoleEnum.SalerGroup;
                    break;
                case 9:
                    roleEnum = RoleEnum.System;
                    break;
                case 10:
                    roleEnum = RoleEnum.ChannelManager;
                    break;
                case 13:
                    roleEnum = RoleEnum.Finance;
                    break;
                case 15:
                    roleEnum = RoleEnum.ServiceManager;
                    break;
                case 16:
                    roleEnum = RoleEnum.Promoter;
                    break;
                case 17:
                    roleEnum = RoleEnum.Channel;
                    break;
                case 20:
                    roleEnum = RoleEnum.Support;
                    break;
                case 21:
                    roleEnum = RoleEnum.ProductTest;
                    break;
                case 22:
                    roleEnum = RoleEnum.KaManager;
                    break;
                case 26:
                    roleEnum = RoleEnum.KaSaler;
                    break;
                case 27:
                    roleEnum = RoleEnum.SupportManager;
                    break;
                case 30:
                    roleEnum = RoleEnum.ServiceGroup;
                    break;
            }
            // Callers that need a valid role must check for Unknow, since no exception signals an
            // unmapped id.
            return roleEnum;
        }
        /// <summary>
        /// 根据角色获取对应的服务员类型
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public static ServicerType FindServicerTypeByRoleid(long roleid)
        {
            ServicerType type = ServicerType.Other;
            // The id is first turned into a role, so for example roleid 26 becomes KaSaler and
            // then Ka, while 9 (System), 13 (Finance), 16 (Promoter) or an unmapped id reach the
            // default branch.
            switch (FindRoleById(roleid))
            {
                case RoleEnum.Saler:
                case RoleEnum.SalerGroup:
                case RoleEnum.SalerManager:
                // SupperAdmin and Admin are counted as Saler rather than getting a type of their
                // own.
                case RoleEnum.SupperAdmin:
                case RoleEnum.Admin:
                    type = ServicerType.Saler;
                    break;
                // Service, ServiceGroup and ServiceManager share Servicer; ServiceGroup is id 30,
                // whereas SalerGroup, id 8, goes to Saler.
                case RoleEnum.Service:
                case RoleEnum.ServiceGroup:
                case RoleEnum.ServiceManager:
                    type = ServicerType.Servicer;
                    break;
                case RoleEnum.Support:
                case RoleEnum.SupportManager:
                    type = ServicerType.Support;
                    break;
                case RoleEnum.Channel:
                case RoleEnum.ChannelManager:
                    type = ServicerType.Channel;
                    break;
                // Both KA roles map to Ka, the manager included, as with every other manager role
                // in this switch.
                case RoleEnum.KaSaler:
                case RoleEnum.KaManager:
                    type = ServicerType.Ka;
                    break;
                // ProductTest is the only group made of a single role.
                case RoleEnum.ProductTest:
                    type = ServicerType.ProductTest;
                    break;
                default:
                    type = ServicerType.Other;
                    break;
            }
            return type;
        }
    }
}
