/*
 * Prints one company's work-process list as JSON from the command line, using page size 10 and
 * page 1 by default. Exits with 2 when there are no arguments, 0 when the result reports success,
 * and 1 otherwise.
 */
using System;
using CALMENO.InnerBLL.BLL;
using CALMENO.Public;

namespace CALMENO.InnerBLL.Example
{
    /// <summary>
    /// 用法：CALMENO.InnerBLL.Example.exe 公司ID [每页数量] [页码]，输出该公司需求反馈的 JSON
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("用法: CALMENO.InnerBLL.Example.exe 公司ID [每页数量] [页码]");
                return 2;
            }
            HashObject result = WorkManager.GetWorkProcessList(args[0].ToInt(), args.Length > 1 ? args[1].ToInt() : 10, args.Length > 2 ? args[2].ToInt() : 1);
            Console.WriteLine(result.ToJsonString());
            return result.GetValue("success", false) ? 0 : 1;
        }
    }
}
