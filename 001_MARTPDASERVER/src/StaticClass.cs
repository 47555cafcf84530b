using System.Windows.Forms;

namespace MART_PDA_SERVER
{
    /// <summary>
    /// 프로그램 전체에서 쓰는 값: config 파일의 DB 연결문자열과 프로그램 폴더.
    /// </summary>
    public static class StaticClass
    {
        public static string connectionString = new BasicModul().ReadIni("공통", "DB연결");
        public static string currentPath = Application.StartupPath;
    }
}
