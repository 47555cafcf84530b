using System.IO;

namespace UPDATER_SERVER
{
    /// <summary>
    /// 파일 관련 도구
    /// </summary>
    public class FileTools
    {
        /// <summary>
        /// 파일이 있으면 지운다.
        /// </summary>
        public void DeleteFile(string fileName)
        {
            if (File.Exists(fileName)) File.Delete(fileName);
        }
    }
}
