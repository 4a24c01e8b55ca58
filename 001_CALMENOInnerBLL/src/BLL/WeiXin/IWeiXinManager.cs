/*
 * Share operation and share source codes; the operation values are explicit, and ShareQQ (3) is
 * listed before ShareTimeline (2).
 */
namespace CALMENO.InnerBLL.BLL.WeiXin
{
    using CALMENO.Public;
    using CALMENO.DataAccess;

    public enum EnumWXShareOpType
    {
        ShareAppMessage = 1,
        ShareQQ = 3,
        ShareTimeline = 2,
        ShareWeibo = 4
    }

    public enum EnumWXShareFromType
    {
        eqishow = 1
    }
}
