namespace UPDATER_SERVER
{
    /// <summary>
    /// UpdateFiles.xml 의 항목 하나: 구분(FILE 또는 UPDATE_FILE)과 파일이름.
    /// </summary>
    public class FileList
    {
        public string gubun;
        public string fileName;

        public FileList(string gubun, string fileName)
        {
            this.gubun = gubun;
            this.fileName = fileName;
        }
    }
}
