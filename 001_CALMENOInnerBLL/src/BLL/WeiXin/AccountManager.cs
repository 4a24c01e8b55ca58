/*
 * Registers and signs in users coming from mobile apps and third-party apps linked through WeChat
 * openids. MRegister verifies an SMS code signature, fills registration defaults into the request
 * in place, registers through CustomerManager and then binds the openid. OpenConnect builds a
 * separate registration record with FillRegisterData, whose CheckAppSign verifies the app
 * signature and timestamp. It then either logs into the account already bound to the openid or,
 * after a confirmation round trip, registers a new company, binds it and logs in through DoLogin.
 * The source constants are the register_type codes written into registration data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALMENO.Public;
using CALMENO.InnerBLL.BLL.Customer;
using log4net;
using System.Configuration;
using CALMENO.Public.Weixin;
using CALMENO.Framework;
using CALMENO.Framework.DAL;

namespace CALMENO.InnerBLL.BLL.WeiXin
{
    public class AccountManager
    {
        /// <summary>
        /// register_type codes: FillMobileRegisterData picks one from fromhost, and CheckAppSign
        /// uses SourceAppRegister for signed app registrations.
        /// </summary>
        private const int SourceIosStore = 5;
        private const int SourceAndroidStore = 4;
        private const int SourceWeixinFollow = 3;
        private const int SourceAppRegister = 6;

        /// <summary>
        /// 手机用户注册
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HashObject MRegister(HashObject data)
        {
            try
            {
                string smscode = data.GetString("smscode").Trim();
                string smscodes = data.GetString("smscode_s");

                // smscode_s is sent back by the client. It must equal the signature of the entered
                // code followed by the trimmed cellphone, made with the sms_sign_key setting;
                // otherwise a failure result is returned without registering.
                if (Crypt.CreateSign(smscode + data.GetString("cellphone").Trim(), 0, Tools.LoadInnerCfg("sms_sign_key")) != smscodes)
                {
                    return HashObject.CreateWith("success", false).With("msg", "短信验证码错误");
                }

                // data is changed in place and then passed on as the registration input.
                FillMobileRegisterData(data);

                HashObject sret = new CustomerManager().PublicCustomerRegister(data, true);

                if (sret.GetValue<bool>("success", false))
                {
                    // The default noGroup false means the WeChat group change also runs after
                    // binding.
                    BindOpenId(data, sret);
                }

                return sret;
            }
            catch (Exception err)
            {
                // Failures are logged and written to the registration log, then rethrown unchanged
                // to the caller.
                LogManager.GetLogger("reg:注册失败").Error("", err);

                new CustomerManager().WriteRegLog("注册失败" + err.Message, "POST_REGISTER_END", err.Source, data);

                throw;
            }
        }

        /// <summary>
        /// Sets the admin name to the cellphone, the company real name from the
        /// official_companyrealname setting, and the client ip.
        /// </summary>
        private void FillMobileRegisterData(HashObject data)
        {
            data["adminname", true] = data.GetString("cellphone");
            data["companyrealname", true] = Tools.LoadInnerCfg("official_companyrealname");
            data["clientip", true] = data.GetString("_clientip");

            string openid = data.GetString("openid");

            data["agentid", true] = 0;
            data["salerid", true] = 0;
            var formHost = data.GetString("fromhost");

            // fromhost is compared trimmed and case-insensitively: ios gives 5, android 4, weixin
            // 3, and anything else 0.
            var source = 0;
            if (formHost.Trim().Equals("ios", StringComparison.OrdinalIgnoreCase))
            {
                source = SourceIosStore;
            }
            else if (formHost.Trim().Equals("android", StringComparison.OrdinalIgnoreCase))
            {
                source = SourceAndroidStore;
            }
            else if (formHost.Trim().Equals("weixin", StringComparison.OrdinalIgnoreCase))
            {
                source = SourceWeixinFollow;
            }

            data["register_type", true] = source;

            // Without an openid, agentid and salerid stay 0 and no sourceflag is set.
            if (string.IsNullOrEmpty(openid))
            {
                return;
            }

            // Agent, saler and source flag are taken from the openid's wxcodesub login record when
            // one exists.
            HashObject linkinfo = WeixinBLL.GetLoginInfoByOpenid(openid, "wxcodesub");
            if (linkinfo != null && linkinfo.Count > 0)
            {
                long agentid = linkinfo.GetLong("qagentid");
                long salerid = linkinfo.GetLong("qsalerid");
                int sourceflag = linkinfo.GetInt("sourceflag");

                data["agentid", true] = agentid;
                data["salerid", true] = salerid;
                data["sourceflag", true] = sourceflag;
            }
        }

        /// <summary>
        /// 微信启动页的注册，
        /// 如果注册成功，产生一个对应关系
        /// 如果注册不成功，也自动登录原有账号
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="fromProduct">是否产品方调用</param>
        /// <returns></returns>
        public HashObject OpenConnect(HashObject data, bool fromProduct = true)
        {

            // isreg starts false and becomes true once registration is attempted or the phone is
            // found taken, which lets callers tell a registration path from a plain login.
            HashObject ret = HashObject.CreateWith("isreg", false);

            try
            {
                // Signature checking is forced on, so a missing parameter, unknown app, bad
                // signature or stale timestamp throws here and the general catch below turns it
                // into msg/message.
                HashObject registdata = FillRegisterData(data, true);

                // The lookup uses the platform after CheckAppSign, i.e. the app's platformname.
                HashObject openInfo = WeixinBLL.GetLoginInfoByOpenid(registdata.GetString("openid"), registdata.GetString("platform"));

                if (openInfo == null || openInfo.Count == 0)
                {
                    #region 需要确认
                    // A first call without confirm only probes the phone. If CheckMobile does not
                    // throw, the caller is asked to confirm and call again with confirm set.
                    // MobileExistsException means the phone belongs to an existing account that
                    // must be unbound first.
                    if (string.IsNullOrEmpty(data.GetString("confirm")))
                    {
                        string cellphone = registdata["cellphone", true].ToString();
                        try
                        {
                            GlobalBLL.CheckMobile(cellphone);

                            ret["type", true] = "needconfirm";
                            ret["msg", true] = "确认接入来肯云商吗";
                            ret["message", true] = "确认接入来肯云商吗";
                            return ret;
                        }
                        catch (MobileExistsException mex)
                        {
                            ret["type", true] = "exists";
                            ret["msg", true] = string.Format("{0} 请先进行解绑或者联系来肯客服进行处理", mex.Message);
                            ret["message", true] = string.Format("{0} 请先进行解绑或者联系来肯客服进行处理", mex.Message);
                            ret["isreg", true] = true;
                            return ret;
                        }



                    }
                    #endregion

                    // ret is replaced by the registration result, so isreg has to be set again
                    // afterwards.
                    ret = new CustomerManager().PublicCustomerRegister(registdata, true);

                    ret["isreg", true] = true;

                    if (ret.GetValue<bool>("success", false))
                    {
                        // noGroup true skips the WeChat group change. registdata is passed as both
                        // arguments, so the operator and company ids are read from it.
                        BindOpenId(registdata, registdata, true);

                        DoLogin(data, registdata, ret, fromProduct);

                        return ret;

                    }
                    else
                    {
                        ret["msg", true] = "注册失败";
                        ret["message", true] = "注册失败";
                    }
                }
                else
                {
                    // An openid that is already bound skips registration and logs straight in.
                    DoLogin(data, registdata, ret, fromProduct);

                    return ret;
                }
            }
            catch (OperatorNotFoundException)
            {
                // Every exception is caught in this method, so OpenConnect reports failures
                // through msg and message rather than throwing.
                ret["msg", true] = "找不到正确的操作员";
                ret["message", true] = "找不到正确的操作员";
            }
            catch (Exception ex)
            {
                ret["msg", true] = !string.IsNullOrEmpty(ex.Message) ? ex.Message : "登录失败";
                ret["message", true] = !string.IsNullOrEmpty(ex.Message) ? ex.Message : "登录失败";
            }

            return ret;
        }

        /// <summary>
        /// 准备注册用户基本数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public HashObject FillRegisterData(HashObject data, bool chekSign = false)
        {
            HashObject ret = new HashObject();

            ret["cellphone", true] = data.GetString("cellphone");
            ret["companyrealname", true] = data.GetString("companyname");
            ret["openid", true] = data.GetString("uid");
            ret["password", true] = Guid.NewGuid().ToString("N");
            ret["platform", true] = data.GetString("appid", data.GetString("platform")); //强制使用appid的类型
            ret["email", true] = data.GetString("email");
            ret["qq", true] = data.GetString("qq");
            ret["logintype", true] = data.GetString("logintype");

            ret["productversion", true] = 2;

            CheckAppSign(data, chekSign, ret);

            // This check runs after CheckAppSign, so with signing on, the platform tested is the
            // app's platformname.
            if (string.IsNullOrEmpty(ret.GetString("openid")) || string.IsNullOrEmpty(ret.GetString("platform")))
            {
                throw new Exception("参数错误:no openid or appid");
            }

            // forapp is copied after signing; it is also one of the keys left out of the
            // signature.
            ret["forapp", true] = data.GetInt("forapp");

            return ret;
        }

        /// <summary>
        /// Binds an openid to an operator. The operator id comes from data when positive, otherwise
        /// from rdata; the company id always comes from rdata. Nothing is bound when neither has an
        /// operator id, and a blank openid skips everything. Unless noGroup is set, the user is
        /// then moved to a WeChat group using the weixin_key app setting.
        /// </summary>
        public void BindOpenId(HashObject data, HashObject rdata, bool noGroup = false)
        {
            string openid = data.GetString("openid");

            if (!string.IsNullOrWhiteSpace(openid))
            {
                if (data.GetLong("operatorid") > 0 || rdata.GetLong("operatorid") > 0)
                {
                    UserLogin.BindUser(openid, rdata.GetLong("companyid"), data.GetLong("operatorid") > 0 ? data.GetLong("operatorid") : rdata.GetLong("operatorid"), data.GetString("platform"), "", 0, 0, 0);
                }

                if (noGroup)
                {
                    return;
                }
                //加一次标签    
                WxUtil.ChangeUserGroup(openid, ConfigurationManager.AppSettings["weixin_key"]);

            }
        }

        /// <summary>
        /// Logs in by openid and platform, as mobile when logintype is exactly "mobile" and as PC
        /// otherwise. It writes profileid, the session sign, the token and type ok into ret, while
        /// failures only set msg.
        /// </summary>
        private void DoLogin(HashObject data, HashObject regdata, HashObject ret, bool fromProduct)
        {
            UserLogin.LoginPlatform platforms = regdata.GetString("logintype") == "mobile" ? UserLogin.LoginPlatform.Mobile : UserLogin.LoginPlatform.PC;

            HashObject info = UserLogin.LoginByOpenid(regdata.GetString("openid"), regdata.GetString("platform"), platforms);

            if (info != null)
            {
                User user = info.GetValue<User>("user", null);

                if (user != null)
                {
                    ret["profileid", true] = user.CurrentProfileid;
                    ret["s", true] = UserLogin.Sign;
                    ret["tok", true] = UserLogin.Token;
                    ret["type", true] = "ok";
                    // For product callers it also adds the edition, a copy of the user and a
                    // password sign. It adds the app and ERP domains too, which are empty when the
                    // user has no product domain.
                    if (fromProduct)
                    {
                        ret["productv", true] = user.ProductVersion;
                        ret["userinfo", true] = user.Clone();

                        ret["pwdsign", true] = user.GetValidatePasswordSign();


                        ret["appurl", true] = user.GetProductDomain() == null ? "" : user.GetProductDomain().GetString("appdomain");
                        ret["erpurl", true] = user.GetProductDomain() == null ? "" : user.GetProductDomain().GetString("erpdomain");
                        ret["appurl", true] = user.GetProductDomain() == null ? "" : user.GetProductDomain().GetString("appdomain");
                        ret["erpurl", true] = user.GetProductDomain() == null ? "" : user.GetProductDomain().GetString("erpdomain");
                    }

                    // The operation log entry and AfterLogin run for every successful login.
                    user.OpLog(OpType.OpTypes.修改, "从" + regdata.GetString("platformname") + (platforms == UserLogin.LoginPlatform.Mobile ? "移动端" : "PC端") + "登录");
                    new CustomerManager().AfterLogin(user);
                }
                else
                {
                    ret["msg", true] = "登录失败";
                }
            }
            else
            {
                ret["msg", true] = "没有找到对应公司信息";
            }
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="data"></param>
        /// <param name="chekSign"></param>
        /// <param name="registdata"></param>
        private static void CheckAppSign(HashObject data, bool chekSign, HashObject registdata)
        {
            // Runs only when chekSign is true. Requires appid, nonstr, timespan, uid and
            // cellphone, and looks up the app. Before any signature check it writes register_type
            // 6, platform, platformname, register_type_name and agentid from the app into
            // registdata.
            if (chekSign)
            {
                //验证签名
                List<string> ignorekeys = new List<string>
                {
                    "nofilter","_clientip","_user_agent","_session_id","_app_client_version","confirm","forapp"
                };

                if (string.IsNullOrEmpty(data.GetString("appid")))
                {
                    throw new Exception("缺少参数APPID，或者参数无效");
                }

                if (string.IsNullOrEmpty(data.GetString("nonstr")))
                {
                    throw new Exception("缺少参数nonstr，或者参数无效");
                }

                if (string.IsNullOrEmpty(data.GetString("timespan")))
                {
                    throw new Exception("缺少参数timespan，或者参数无效");
                }

                if (string.IsNullOrEmpty(data.GetString("uid")))
                {
                    throw new Exception("缺少参数uid，或者参数无效");
                }
                if (string.IsNullOrEmpty(data.GetString("cellphone")))
                {
                    throw new Exception("缺少参数cellphone，或者参数无效");
                }

                HashObject openinfo = new OpenAppBLL().GetAppInfo(data.GetString("appid"));

                if (openinfo == null || openinfo.Count == 0)
                {
                    throw new Exception("APPID无效");
                }

                string secret = openinfo.GetString("appsecret");

                string plt = openinfo.GetString("platformname");

                registdata["register_type", true] = SourceAppRegister;
                registdata["platform", true] = plt; //强制使用appid的类型
                registdata["platformname", true] = openinfo.GetString("appname");

                registdata["register_type_name", true] = openinfo.GetString("appname");

                registdata["agentid", true] = openinfo.GetLong("agentid");

                HashObject signdatas = new HashObject();

                //剔除掉需要剔除的键值
                foreach (var k in data.Keys)
                {
                    if (ignorekeys.Contains(k))
                    {
                        continue;
                    }

                    signdatas[k, true] = data[k, true];
                }

                // Every remaining request key is checked against the signature using the app's
                // secret.
                if (!WxUtil.CheckWxResponseSign(signdatas, secret))
                {
                    throw new Exception("签名无效");
                }

                // timespan is read as Unix seconds and compared with the server's UTC clock. A
                // difference over 300 seconds either way is logged with the request data and
                // rejected, e.g. a request stamped 301 seconds before or after server time fails.
                Double timespan = data.GetValue<Double>("timespan", 0);

                TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);

                if (Math.Abs(ts.TotalSeconds - timespan) > 300)
                {
                    LogManager.GetLogger("时间戳").ErrorFormat("时间戳过期或时间戳无效,源数据:{0} ,服务器时间戳:{1}",
                        data.ToJsonString(),
                        ts.TotalSeconds);
                    throw new Exception("时间戳过期或时间戳无效");
                }
            }
        }


    }
}
