/*
 * Who acted on an order: 1 customer service, 2 customer. PlaceOrder aliases Customer.
 */
namespace CALMENO.InnerBLL.Enum
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public enum OrderOpType
    {
        [Description("客服")]
        Agent = 1,
        [Description("客户")]
        Customer = 2,
        [Description("客户")]
        PlaceOrder = Customer
    }
}
