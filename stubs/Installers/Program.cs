// 占位安装程序：网站的插件与客户端下载只读取它的文件版本
public static class Program
{
    public static void Main()
    {
        System.Console.WriteLine("placeholder installer " + typeof(Program).Assembly.GetName().Version);
    }
}
