/*
 * Checks the business layer's static helpers: configuration lookup from a database row with an
 * optional appSettings override, week and month date arithmetic, workday stepping, verification
 * codes, role and enum mappings, and a SQL condition builder. The override case copies the running
 * config file with is_read_from_file switched to true. It then runs ReadFromFile inside a new
 * AppDomain that loads that copy, so the current domain keeps its own settings. The domain is
 * unloaded in finally even when an assertion inside it fails.
 */
using System;
using System.IO;
using CALMENO.InnerBLL;
using CALMENO.InnerBLL.Enum;
using Xunit;

namespace CALMENO.Tests
{
    /// <summary>
    /// 工具方法与枚举辅助（走私有 MariaDB）
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void LoadInnerCfg_ReadsDatabaseRow_AndAppSettingOverridesOnlyWhenAllowed()
        {
            Assert.Equal("800000000", Tools.LoadInnerCfg("official_qq"));
            Assert.Null(Tools.LoadInnerCfg("no_such_cfg"));
            //is_read_from_file 为 true 时 appSettings 优先（在另一个配置的程序域中执行）
            string config = Path.Combine(Path.GetTempPath(), "calmeno-read-from-file.config");
            // The switch is a literal text replace, so the source config must contain exactly this
            // attribute text; otherwise the copy keeps false and ReadFromFile fails.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("key=\"is_read_from_file\" value=\"false\"", "key=\"is_read_from_file\" value=\"true\""));
            // ApplicationBase reuses the current bin folder so the new domain loads the same
            // assemblies; only the configuration file differs.
            AppDomain domain = AppDomain.CreateDomain("read_from_file", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The callback is a static method because it runs in the other domain; an
                // assertion thrown there comes back as an exception and fails this test.
                domain.DoCallBack(ReadFromFile);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs only in the child domain, where the expected values come from the copied
        /// appSettings instead of the database row checked above.
        /// </summary>
        private static void ReadFromFile()
        {
            Assert.Equal("123456", Tools.LoadInnerCfg("official_qq"));
            Assert.Equal("15", Tools.LoadInnerCfg("register_add_days"));
        }

        [Fact]
        public void DateHelpers()
        {
            // 2026-12-07 是周一
            Assert.True(Tools.IsSameWeek(new DateTime(2026, 12, 7), new DateTime(2026, 12, 13)));
            // With Monday the 7th, the 13th is a Sunday and the 14th the next Monday, so the weeks
            // end on Sunday.
            Assert.False(Tools.IsSameWeek(new DateTime(2026, 12, 13), new DateTime(2026, 12, 14)));
            Assert.False(Tools.IsSameWeek(new DateTime(2026, 12, 1), new DateTime(2026, 12, 20)));
            // Adding two months to Dec 31 clamps to Feb 28, and the time of day is dropped from
            // the formatted string.
            Assert.Equal("2027-02-28", Tools.GetParamMonthTime(2, new DateTime(2026, 12, 31, 15, 0, 0)));
            Assert.Equal("2026-11-30", Tools.GetParamMonthTime(-1, new DateTime(2026, 12, 30)));
            // 节假日接口不可达时按工作日计算
            Assert.Equal(new DateTime(2026, 12, 12), Tools.GetLatelyWorkDay(new DateTime(2026, 12, 10), 2));
            // With the second argument left out, the start day itself comes back.
            Assert.Equal(new DateTime(2026, 12, 10), Tools.GetLatelyWorkDay(new DateTime(2026, 12, 10)));
        }

        [Fact]
        public void SourceFlagAndVerifyCode()
        {
            Assert.True(Tools.HaveSourceFlag(10));
            Assert.False(Tools.HaveSourceFlag(99999));
            // The default length is six digits; an explicit length changes only the digit count.
            string code = Tools.CreateVerifyCode();
            Assert.Matches("^[0-9]{6}$", code);
            Assert.Matches("^[0-9]{4}$", Tools.CreateVerifyCode(4));
        }

        [Fact]
        public void FindRole_MapsBothWays()
        {
            // Unknow maps to id 0, and an unmapped id such as 4 maps back to Unknow.
            Assert.Equal(21, FindRole.FindRoleidByRole(RoleEnum.ProductTest));
            Assert.Equal(0, FindRole.FindRoleidByRole(RoleEnum.Unknow));
            Assert.Equal(RoleEnum.KaSaler, FindRole.FindRoleById(26));
            Assert.Equal(RoleEnum.Unknow, FindRole.FindRoleById(4));
            // Role ids not classed as saler or servicer, such as 13, fall back to Other.
            Assert.Equal(ServicerType.Saler, FindRole.FindServicerTypeByRoleid(5));
            Assert.Equal(ServicerType.Servicer, FindRole.FindServicerTypeByRoleid(30));
            Assert.Equal(ServicerType.Other, FindRole.FindServicerTypeByRoleid(13));
        }

        [Fact]
        public void ShowEnumName_AndCustomerLevelGroups()
        {
            // A value with no enum member yields an empty string, not null.
            Assert.Equal("付费客户", ShowEnumName.GetEnumName<CustomerType>(2));
            Assert.Equal("", ShowEnumName.GetEnumName<CustomerType>(7));
            Assert.Equal("库存", ShowEnumName.GetEnumName<ManageBusiness>((int)ManageBusiness.Kc));
            Assert.True(ShowEnumName.IsRelatedCustomerLevel(CustomerLevelParent.C, (int)CustomerLevel.C6));
            Assert.False(ShowEnumName.IsRelatedCustomerLevel(CustomerLevelParent.C, (int)CustomerLevel.D0));
            Assert.False(ShowEnumName.IsRelatedCustomerLevel(CustomerLevelParent.Q, (int)CustomerLevel.Q));
        }

        [Fact]
        public void VisibleTypeSql_BuildsCondition()
        {
            // LK lists every value from 1 to 7 with the 1 bit set, and SELFBUY every one with the
            // 4 bit set. ALL and ForDetail give an always-true condition, and each result starts
            // with a space.
            Assert.Equal(" visible_type in(1,3,5,7)", VisibleTypeSql.loadSql(VisibleType.LK));
            Assert.Equal(" visible_type in(4,5,6,7)", VisibleTypeSql.loadSql(VisibleType.SELFBUY));
            Assert.Equal(" true ", VisibleTypeSql.loadSql(VisibleType.ALL));
            Assert.Equal(" true ", VisibleTypeSql.loadSql(VisibleType.ForDetail));
        }
    }
}
