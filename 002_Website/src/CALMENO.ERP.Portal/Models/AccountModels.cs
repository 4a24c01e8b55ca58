/*
 * Plain form models with lowercase property names: logon by company name, user name and password,
 * and password reset by cellphone, SMS code and new password.
 */
namespace CALMENO.ERP.Portal.Models
{
    /// <summary>
    /// 登录账号（体验帐套）
    /// </summary>
    public class LogOnModel
    {
        public string companyname { get; set; }

        public string username { get; set; }

        public string password { get; set; }
    }

    /// <summary>
    /// 重设密码表单
    /// </summary>
    public class ResetPWDModel
    {
        public string cellphone { get; set; }

        public string smscode { get; set; }

        public string password { get; set; }
    }
}
