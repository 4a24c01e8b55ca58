/*
 * Builds a SQL WHERE fragment that filters rows by visible_type for the given audience.
 */
using System;
using System.Linq;

namespace CALMENO.InnerBLL.Enum
{
    public class VisibleTypeSql
    {
        public static string loadSql(VisibleType visibleType)
        {
            // The value lists read as bit sets over 1 to 7: LK takes the values with bit 1 set,
            // Agent bit 2 and Customer bit 4, so 7 is visible to all three; ALL replaces the test
            // with true.
            string sqlWhere = " visible_type in";
            if (visibleType == VisibleType.LK)
            {
                sqlWhere = sqlWhere + "(1,3,5,7)";
            }
            else if (visibleType == VisibleType.Agent)
            {
                sqlWhere = sqlWhere + "(2,3,6,7)";
            }
            else if (visibleType == VisibleType.Customer)
            {
                sqlWhere = sqlWhere + "(4,5,6,7)";
            }
            else if (visibleType == VisibleType.ALL)
            {
                sqlWhere = " true ";
            }
            return sqlWhere;
        }
    }
}
