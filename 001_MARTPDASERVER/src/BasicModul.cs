using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MART_PDA_SERVER
{
    /// <summary>
    /// 공통 모듈: config 파일, 형변환, 로그, 프로그램 실행. MART_PDA_SERVER와 UPDATER_SERVER가 함께 쓴다.
    /// </summary>
    public class BasicModul
    {
        /// <summary>
        /// Static, so every BasicModul instance and every thread shares one lock, and log lines are
        /// appended one at a time.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// 프로그램 폴더
        /// </summary>
        private static string ProgramPath
        {
            // BaseDirectory is the folder of the running program, not the current directory, so
            // config.ini and the log folders are found the same way however the process was
            // started.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 설치된 폴더의 config 파일 (메모장으로 편집)
        /// </summary>
        private static string ConfigFileName
        {
            get { return Path.Combine(ProgramPath, "config.ini"); }
        }

        private List<string> readConfigLines()
        {
            // A missing file reads as no lines. ReadIni then gives "", ReadIniSections gives an
            // empty array, and WriteIni creates the file with a new section.
            if (!File.Exists(ConfigFileName)) return new List<string>();
            return new List<string>(File.ReadAllLines(ConfigFileName, Encoding.UTF8));
        }

        private static bool isSection(string line, out string section)
        {
            string s = line.Trim();
            // A header needs at least two characters, with '[' first and ']' last. The inner name
            // is trimmed, so "[ DB ]" gives "DB" and "[]" gives "".
            section = s.Length > 1 && s[0] == '[' && s[s.Length - 1] == ']' ? s.Substring(1, s.Length - 2).Trim() : null;
            return section != null;
        }

        /// <summary>
        /// config 파일의 [section] 아래 key=값 을 읽는다. 없으면 "".
        /// </summary>
        public string ReadIni(string section, string key)
        {
            // Key lines before the first header belong to no section, so a section name never
            // matches them.
            string current = null;
            foreach (string line in readConfigLines())
            {
                string name;
                if (isSection(line, out name)) { current = name; continue; }
                // Only the first '=' splits the line, so a value may itself contain '='. A line
                // starting with '=' has no key. Keys compare case-sensitively, and the first match
                // in the section wins.
                int eq = line.IndexOf('=');
                if (current == section && eq > 0 && line.Substring(0, eq).Trim() == key)
                    return line.Substring(eq + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// config 파일의 섹션 이름들
        /// </summary>
        public string[] ReadIniSections()
        {
            List<string> sections = new List<string>();
            foreach (string line in readConfigLines())
            {
                string name;
                if (isSection(line, out name)) sections.Add(name);
            }
            return sections.ToArray();
        }

        /// <summary>
        /// config 파일의 [section] 아래 key=값 을 쓴다. 섹션이나 키가 없으면 추가한다.
        /// </summary>
        public void WriteIni(string section, string key, string value)
        {
            List<string> lines = readConfigLines();
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name;
                if (isSection(lines[i], out name)) { current = name; continue; }
                if (current != section) continue;
                // sectionEnd ends just after the last non-header line of the section, blank lines
                // included, so a new key goes at the end of its section. If the same header
                // appears twice, lines under both count.
                sectionEnd = i + 1;
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && lines[i].Substring(0, eq).Trim() == key)
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(ConfigFileName, lines.ToArray(), Encoding.UTF8);
                    return;
                }
            }
            if (sectionEnd < 0)
            {
                // This is reached when the section has no lines under it or has no header at all.
                // In the second case FindIndex gives -1, so sectionEnd becomes 0.
                sectionEnd = lines.FindIndex(l => { string name; return isSection(l, out name) && name == section; }) + 1;
                // With no header, one is appended at the end of the file and the key goes right
                // below it.
                if (sectionEnd == 0) { lines.Add("[" + section + "]"); sectionEnd = lines.Count; }
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(ConfigFileName, lines.ToArray(), Encoding.UTF8);
        }

        public bool IsNumeric(string value)
        {
            decimal number;
            // This style allows a sign, a decimal point and thousands separators, but no exponent.
            // The invariant culture makes "1,234.5" numeric on any machine.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        public int ToInt(object value)
        {
            return ToInt(value, 0);
        }

        /// <summary>
        /// 정수로 변환, 변환할 수 없으면 defaultValue
        /// </summary>
        public int ToInt(object value, int defaultValue)
        {
            decimal number;
            if (value == null || !decimal.TryParse(value.ToString().Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return defaultValue;
            // The cast truncates toward zero, so "12.9" gives 12 and "-1.5" gives -1. Outside the
            // int range it throws OverflowException instead of returning defaultValue.
            return (int)number;
        }

        public decimal ToDecimal(string value, decimal defaultValue)
        {
            decimal number;
            if (value == null || !decimal.TryParse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return defaultValue;
            return number;
        }

        public decimal Round(decimal value, int decimals)
        {
            // Halves round away from zero: 2.345 to two places gives 2.35, and -2.345 gives -2.35.
            // The default banker's rounding would give 2.34.
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 범위를 벗어나도 예외 없이 잘라낸다. 벗어난 부분은 "".
        /// </summary>
        public string ToSubstring(string value, int startIndex, int length)
        {
            if (value == null || startIndex < 0 || startIndex >= value.Length || length <= 0) return "";
            // The length is clipped to what remains: ("20240105", 0, 6) gives "202401", and
            // ("abc", 1, 10) gives "bc".
            return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
        }

        /// <summary>
        /// PDA의 숫자 일시(yyyyMMddHHmm, 초까지는 14자리)를 pattern 모양으로 바꾼다.
        /// pattern의 영문자 자리마다 숫자를 차례로 채운다: "YYYY-MM-DD HH:MM" → "2026-12-14 09:30".
        /// 숫자가 모자라면 값 그대로 돌려준다.
        /// </summary>
        public string ToDateString(object value, string pattern)
        {
            string digits = value == null ? "" : value.ToString().Trim();
            StringBuilder result = new StringBuilder();
            int next = 0;
            foreach (char c in pattern)
            {
                // Which letter appears in the pattern does not matter. Each letter takes the next
                // digit in order, and digits past the last letter are dropped, so "20240105093045"
                // with "YYYY-MM-DD HH:MM" gives "2024-01-05 09:30".
                if (!char.IsLetter(c)) { result.Append(c); continue; }
                // Too few digits returns the trimmed input, not a partly filled pattern. A null
                // value gives "".
                if (next >= digits.Length) return digits;
                result.Append(digits[next++]);
            }
            return result.ToString();
        }

        /// <summary>
        /// 이 컴퓨터의 IPv4 주소
        /// </summary>
        public string localIP()
        {
            try
            {
                // Returns the first IPv4 address the resolver lists, or "" when there is none or
                // the lookup throws.
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                    if (address.AddressFamily == AddressFamily.InterNetwork) return address.ToString();
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 프로그램 폴더 아래 folder 에 PDA번호별, 날짜별 로그파일로 한 줄 추가.
        /// </summary>
        public void LogSave(string lineString, string folder, string noPda)
        {
            string logPath = Path.Combine(ProgramPath, folder);
            lock (logLock)
            {
                Directory.CreateDirectory(logPath);
                // The date in the file name is taken at each write, so lines after midnight go to
                // the next day's file, for example "PDA" + noPda + "_20240105.log".
                // CreateDirectory does nothing when the folder already exists.
                File.AppendAllText(Path.Combine(logPath, "PDA" + noPda + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                                   lineString + Environment.NewLine, Encoding.UTF8);
            }
        }

        /// <summary>
        /// 프로그램 폴더의 fileName 을 실행
        /// </summary>
        public void ExecuteProgram(string fileName, ProcessWindowStyle windowStyle)
        {
            // fileName is resolved against the program folder. The working directory is set there
            // too, so the started program's relative paths resolve from the same folder.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(ProgramPath, fileName));
            startInfo.WorkingDirectory = ProgramPath;
            startInfo.WindowStyle = windowStyle;
            Process.Start(startInfo);
        }
    }
}
