/*
 * Attachment categories with implicit values, from 0 for OrderAgreement to 4 for CompanyManage.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.Runtime.CompilerServices;

    public enum AttachmentType
    {
        OrderAgreement,
        OrderPay,
        Ticket,
        AgentPay,
        CompanyManage
    }
}
