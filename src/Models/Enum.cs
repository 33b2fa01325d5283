namespace Apimanager_backend.Models;

/// <summary>
/// Members get implicit values starting at 0. Inserting a member in the middle shifts every later
/// value.
/// </summary>
public enum OrderStatus
{
    Pending,    // 待处理
    Completed,  // 已完成
    Cancelled,  // 已取消
    Failed      // 失败
}

public enum OrderType
{
    Recharge,   // 充值
    Purchase,   // 购买
    Refund      // 退款
}

public enum ApiMethod
{
    GET,
    POST,
    PUT,
    DELETE
}
