/*
 * Static helpers for a mod running inside a Unity game process: debug logging to dated files,
 * stack inspection, reflection access to non-public members, text and XML file IO, embedded
 * resource reading, INI settings through Kernel32, and raw memory reads and writes. The
 * method-replacement section builds on GetFnPtr and the memory helpers. It takes the native entry
 * points of two same-named methods, saves bytes from the start of the original and overwrites them
 * with a relative jump to the replacement. Each pair is cached in a dictionary so the patch can be
 * undone and reapplied. Log, GetINI and SetINI resolve their files against GetDefaultPath, which
 * is computed once and cached unless SetDefaultPath sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

namespace XiakeEx
{
    public static class CommFunc
    {
        #region Log

        /// <summary>
        /// Call sites are compiled away unless DEBUG is defined. Logging is opt-in: nothing is
        /// written if the default path directory does not exist. Each call appends one line made of
        /// the time and each argument, separated by spaces. For example, Log("hp", 5) at 14:03:07
        /// writes "14:03:07 hp 5" to a file named after the current date.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Log(params object[] aVal)
        {
            string sPath = GetDefaultPath();
            if (!Directory.Exists(sPath))
            {
                return;
            }

            DateTime today = DateTime.Now;
            string sFileName = today.ToString("yyyy-MM-dd") + ".log";

            StringBuilder sb = new StringBuilder();
            sb.Append(today.ToString("HH:mm:ss"));
            foreach (object obj in aVal)
            {
                sb.Append(" ");
                sb.Append(obj);
            }
            sb.Append("\r\n");

            try
            {
                // StrToFile already returns false on IO errors; the empty catch keeps any other
                // failure from reaching the caller.
                CommFunc.StrToFile(sPath + sFileName, sb.ToString(), true);
            }
            catch
            {
            }
        }

        #endregion // Log

        #region Call Stack

        /// <summary>
        /// Starts at frame 1, skipping this method's own frame, and formats each frame's declaring
        /// type and method name into a buffer.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogStack()
        {
            StringBuilder sb = new StringBuilder();
            StackTrace st = new StackTrace();
            StackFrame[] stacks = st.GetFrames();
            for (int i = 1; i < stacks.Length; i++)
            {
                    MethodBase mb = stacks[i].GetMethod();
                    sb.AppendFormat("[CALL STACK][{0}]: {1}.{2}", i, mb.DeclaringType.FullName, mb.Name);
                    sb.AppendLine();
            }
        }

        /// <summary>
        /// Frame 0 is this method, so the default level 1 names the direct caller and 2 the
        /// caller's caller. Returns an empty string when the stack is not that deep; otherwise
        /// returns the same type-plus-name key the replacement dictionary uses, built from
        /// ReflectedType.
        /// </summary>
        public static string GetCurMethodName(int nLevel = 1)
        {
            StackTrace st = new StackTrace();
            StackFrame[] stacks = st.GetFrames();
            if (nLevel >= stacks.Length)
            {
                return "";
            }

            MethodBase mb = stacks[nLevel].GetMethod();
            string sKey = SReplaceMethod.GetKey(mb.ReflectedType, mb.Name); 
            return sKey;
        }

        #endregion // Call Stack

        #region Replace Method

        /// <summary>
        /// Filled on the first three-argument ReplaceMethod call for a pair, so later toggles reuse
        /// the saved bytes and addresses.
        /// </summary>
        static Dictionary<string, SReplaceMethod> s_rplMethod = new Dictionary<string, SReplaceMethod>();

        /// <summary>
        /// Holds one original/replacement pair: their native entry addresses, the four original
        /// bytes after the first byte, and the four jump-offset bytes that replace them.
        /// </summary>
        private class SReplaceMethod
        {
            public Type OrgType;
            public Type ChgType;
            public string MethodName;
            public int nFnOrg;
            public int nFnChg;
            public byte[] OrgData;
            public byte[] ChgData;
            
            /// <summary>
            /// Type name is joined directly to the method name with no separator.
            /// </summary>
            public static string GetKey(Type t, string sMethodName)
            {
                return t.ToString() + sMethodName;
            }
        }

        /// <summary>
        /// Level 2 skips GetCurMethodName and this method, so the key comes from the method that
        /// called this one. Because the three-argument overload keys by the replacement type, a
        /// replacement method can toggle its own patch without passing any types. Returns false if
        /// that method was never registered.
        /// </summary>
        public static bool ReplaceMethod(bool bReplace)
        {
            string sKey = GetCurMethodName(2);
            if (!s_rplMethod.ContainsKey(sKey))
            {
                return false;
            }
            SReplaceMethod rm = s_rplMethod[sKey];
            return ReplaceMethod(rm, bReplace);
        }

        /// <summary>
        /// Writes five bytes at the original entry: one opcode byte, then a four-byte operand.
        /// Patching writes E9 and the relative offset to the replacement. Restoring writes the
        /// fixed byte 0x55, not a saved copy, followed by the four saved bytes. Returns true
        /// regardless of whether the writes took effect.
        /// </summary>
        private static bool ReplaceMethod(SReplaceMethod rm, bool bReplace)
        {
            byte[] abNewCall = null;
            byte[] abChgData = null;

            if (bReplace)
            {
                abNewCall = new byte[] { 0xe9 };  // JMP NEAR
                abChgData = rm.ChgData;
            }
            else
            {
                abNewCall = new byte[] { 0x55 };  // PUSH EBP
                abChgData = rm.OrgData;
            }

            // The opcode goes at the entry and the operand directly after it, matching the layout
            // the offset was computed for.
            WriteMemory(rm.nFnOrg, abNewCall);
            WriteMemory(rm.nFnOrg + 1, abChgData);

            return true;
        }

        public static bool ReplaceMethod(Type tOrg, Type tChg, string sMethodName, bool bReplace = true)
        {
            string sKey = SReplaceMethod.GetKey(tChg, sMethodName); 

            SReplaceMethod rm = null;

            // key fn replace
            if (!s_rplMethod.TryGetValue(sKey, out rm))
            {
                // GetFnPtr returns the address as an Int32, which IntPtr.ToInt32 allows only when
                // the address fits in 32 bits.
                int nFnOrg = CommFunc.GetFnPtr(tOrg, sMethodName); 
                int nFnChg = CommFunc.GetFnPtr(tChg, sMethodName); 

                byte[] abOrgData = new byte[4];
                // Saves the four bytes the jump operand will overwrite, so the restore path can
                // put them back.
                ReadMemory(nFnOrg + 1, abOrgData);

                // A near jump's operand is relative to the address after the five-byte
                // instruction. With the original at 0x1000 and the replacement at 0x3000, the
                // operand is 0x3000 - 0x1005 = 0x1FFB, which gives the bytes FB 1F 00 00 on
                // little-endian x86.
                int nNewCall = nFnChg - (nFnOrg + 5);
                byte[] abChgData = BitConverter.GetBytes(nNewCall);

                rm = new SReplaceMethod();
                rm.OrgType = tOrg;
                rm.ChgType = tChg;
                rm.nFnOrg = nFnOrg;
                rm.nFnChg = nFnChg;
                rm.OrgData = abOrgData;
                rm.ChgData = abChgData;
                rm.MethodName = sMethodName;

                // Runs only on the first call for this key. A later call with a different original
                // type, but the same replacement type and method name, reuses this first entry.
                s_rplMethod.Add(sKey, rm); 
            }

            return ReplaceMethod(rm, bReplace);
        }

        /// <summary>
        /// 功能：取得一个类型的某一函数指针 
        /// 参数：t: 类型, sFnName: 函数名 
        /// 返回：函数指针 
        /// </summary>
        public static int GetFnPtr(Type t, string sFnName)
        {
            // Matches instance and static, public and non-public methods. GetMethod throws
            // AmbiguousMatchException if the name is overloaded.
            MethodInfo method = t.GetMethod(sFnName, BindingFlags.Instance
                | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            // This native entry address is where the patch bytes are written.
            IntPtr addr = method.MethodHandle.GetFunctionPointer();
            return addr.ToInt32();
        }

        #endregion // Replace Method

        #region Reflection

        /// <summary>
        /// Only non-public fields are searched, instance or static; pass a null obj for a static
        /// field.
        /// </summary>
        public static object GetObjField(Type t, string sFieldName, object obj = null)
        {
            FieldInfo fi = t.GetField(sFieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            return fi.GetValue(obj); 
        }

        /// <summary>
        /// Searches the runtime type of obj and returns null for a null object.
        /// </summary>
        public static object GetPriField(object obj, string sFieldName)
        {
            if (obj == null)
            {
                return null;
            }

            Type t = obj.GetType();
            return GetObjField(t, sFieldName, obj); 
        }

        /// <summary>
        /// Unlike GetObjField, the flags omit Static, so only instance fields match. A null object
        /// is ignored.
        /// </summary>
        public static void SetPriField(object obj, string sFieldName, object val)
        {
            if (obj == null)
            {
                return;
            }
            Type t = obj.GetType();

            FieldInfo fi = t.GetField(sFieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            fi.SetValue(obj, val); 
        }

        /// <summary>
        /// obj must be non-null because its runtime type is read first, and aParam must match the
        /// method's parameters for Invoke.
        /// </summary>
        public static object RunPriMethod(object obj, string sMethodName, params object[] aParam)
        {
            Type t = obj.GetType();
            MethodInfo mi = t.GetMethod(sMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic);
            return mi.Invoke(obj, aParam);
        }

        #endregion // Reflection 

        #region File IO

        /// <summary>
        /// Overwrites the file instead of appending; the ref argument is only read.
        /// </summary>
        public static bool StrToFileAll(string sFileName, ref string sText)
        {
            return StrToFile(sFileName, sText, false);
        }

        /// <summary>
        /// Any exception, for example a missing directory, is turned into a false result. The
        /// writer uses StreamWriter's default encoding.
        /// </summary>
        public static bool StrToFile(string sFileName, string sText, bool bAppend)
        {
            try
            {
                using (StreamWriter ow = new StreamWriter(sFileName, bAppend))
                {
                    ow.Write(sText);
                    ow.Flush();
                    ow.Close();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion // File IO

        #region Convert

        /// <summary>
        /// A single generator shared by every Range call, seeded once when the type initializes.
        /// </summary>
        static Random s_rand = new Random();

        /// <summary>
        /// Returns a value in [min, max) because Next(n) excludes n, so Range(3, 6) yields 3, 4 or
        /// 5. When min &gt;= max it returns min, so Range(5, 5) is 5.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (min >= max)
                return min;
            int n = s_rand.Next(max - min);
            n += min;
            return n;
        }

        /// <summary>
        /// Directory of the assembly containing this code, not of the game executable.
        /// </summary>
        private static string GetAppPath()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string sPath = Path.GetDirectoryName(asm.Location);
            return sPath;
        }

        /// <summary>
        /// A missing file gives an empty array, because the overload's false result is ignored.
        /// </summary>
        public static string[] FileToArr(string sFileName)
        {
            ArrayList arrList = new ArrayList();
            FileToArr(sFileName, arrList);
            return (string[])arrList.ToArray(typeof(string));
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Decodes with Encoding.Default, so the
        /// result depends on the platform's default encoding.
        /// </summary>
        public static bool FileToArr(string sFileName, ArrayList arrList)
        {
            if (!File.Exists(sFileName))
            {
                return false;
            }

            using (StreamReader sr = new StreamReader(sFileName, Encoding.Default))
            {
                // Peek returns -1 at the end of the stream, which ends the loop.
                while (sr.Peek() > 0)
                {
                    string sLine = sr.ReadLine();
                    arrList.Add(sLine);
                }
                sr.Close();
            }

            return true;
        }

        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text. Whitespace is trimmed
        /// first, so " 42 " gives 42.
        /// </summary>
        public static int atoi(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return 0;
            }

            try
            {
                return (Convert.ToInt32(sText.Trim()));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Float division keeps the fraction: ToHalf(3) is 1 + 1.5 = 2.5, and ToHalf(0) is 1.
        /// </summary>
        public static float ToHalf(int nNum)
        {
            float fNum = nNum;
            return 1.0f + fNum / 2;
        }

        #endregion // Convert

        #region Resource

        /// <summary>
        /// Reads from this assembly's resources, not the entry assembly's. A missing resource or
        /// any failure gives an empty string.
        /// </summary>
        public static string GetStrFromResource(string sResName)
        {
            try
            {
                Stream ResStream = GetStreamFromResource(sResName, false);
                if (ResStream == null)
                {
                    return "";
                }

                using (StreamReader sr = new StreamReader(ResStream, Encoding.Default))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Matches by suffix, so "a.txt" finds "Some.Namespace.a.txt". When several names match,
        /// the first in manifest order wins. Returns null when none match.
        /// </summary>
        public static Stream GetStreamFromResource(string sResName, bool bFromMainApp)
        {
            Assembly assembly = null;
            if (bFromMainApp)
            {
                assembly = Assembly.GetEntryAssembly();
            }
            else
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            Stream ResStream = null;
            string[] names = assembly.GetManifestResourceNames();
            foreach (string name in names)
            {
                if (name.EndsWith(sResName))
                {
                    ResStream = assembly.GetManifestResourceStream(name);
                    break;
                }
            }

            return ResStream;
        }

        #endregion Resource

        #region Ini

        /// <summary>
        /// Null until first use; after that GetDefaultPath returns the stored value unchanged.
        /// </summary>
        static string s_DefaultPath = null;

        public static string GetDefaultPath()
        {
            if (s_DefaultPath == null)
            {
                s_DefaultPath = GetAppPath();
                // Strips the managed subfolder, so "...\Game\YoungHero_Data\Managed" becomes
                // "...\Game\". The trailing separator is kept, which is why callers append file
                // names directly.
                s_DefaultPath = s_DefaultPath.Replace("YoungHero_Data\\Managed", "");
            }

            return s_DefaultPath;
        }

        /// <summary>
        /// Supply a trailing separator, because file names are concatenated onto this path without
        /// one.
        /// </summary>
        public static void SetDefaultPath(string sPath)
        {
            s_DefaultPath = sPath;
        }

        static string m_sIniFileName = "config.ini";
        static string m_sIniSection = "OPTION";

        public static void SetIniFileName(string sFileName)
        {
            m_sIniFileName = sFileName;
        }

        public static void SetIniSection(string sName)
        {
            m_sIniSection = sName;
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string strAppName, string strKeyName, string strDefault, StringBuilder sbReturnString, int nSize, string strFileName);

        /// <summary>
        /// An empty key returns the default's text without touching the file. Otherwise the API
        /// returns the value from the configured section, or the default if the key is missing. The
        /// buffer holds 128 characters, so the API truncates longer values.
        /// </summary>
        public static string GetINI(string KeyName, object lpDefault)
        {
            if (string.IsNullOrEmpty(KeyName))
            {
                return lpDefault.ToString();
            }

            string sFilePath = GetDefaultPath() + m_sIniFileName;
            string sSection = m_sIniSection;
            StringBuilder sbValue = new StringBuilder(128);
            GetPrivateProfileString(sSection, KeyName, lpDefault.ToString(), sbValue, sbValue.Capacity, sFilePath);
            return sbValue.ToString();
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string strAppName, string strKeyName, string strKeyValue, string strFileName);

        /// <summary>
        /// Booleans are written as 1 or 0 instead of True or False. Returns the API result, nonzero
        /// on success, or 0 for an empty key without writing.
        /// </summary>
        public static long SetINI(string KeyName, object lpValue)
        {
            if (string.IsNullOrEmpty(KeyName))
            {
                return 0;
            }

            string sFilePath = GetDefaultPath() + m_sIniFileName;
            string sSection = m_sIniSection;
            string strValue = lpValue.ToString();

            if (lpValue is bool)
            {
                strValue = ((bool)lpValue) ? "1" : "0";
            }

            return WritePrivateProfileString(sSection, KeyName, strValue, sFilePath);
        }

        #endregion // Ini

        #region Memory

        /// <summary>
        /// The first overload reports the previous protection through its ref parameter.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int VirtualProtect(IntPtr lpAddress, int dwSize, int flNewProtect, ref int lpflOldProtect);
        [DllImport("kernel32.dll")]
        public static extern int VirtualProtect(IntPtr lpAddress, int dwSize, int flNewProtect, int lpflOldProtect = 0);

        /// <summary>
        /// Win32 page-protection flag values accepted by VirtualProtect.
        /// </summary>
        const int PAGE_NOACCESS = 0x001;
        const int PAGE_READONLY = 0x002;
        const int PAGE_READWRITE = 0x004;
        const int PAGE_WRITECOPY = 0x008;
        const int PAGE_EXECUTE = 0x0010;
        const int PAGE_EXECUTE_READ = 0x020;
        const int PAGE_EXECUTE_READWRITE = 0x040;
        const int PAGE_NOCACHE = 0x200;

        /// <summary>
        /// Copies the bytes to the raw address. Any exception is swallowed, so the caller gets no
        /// signal of failure.
        /// </summary>
        public static void WriteMemory(int nAddr, byte[] aBuf)
        {
            IntPtr ip = (IntPtr)nAddr;
            int nLen = aBuf.Length;

            try
            {
                Marshal.Copy(aBuf, 0, ip, nLen);
            }
            catch
            {
            }

        }

        /// <summary>
        /// If the copy fails, the exception is swallowed and aBuf keeps its earlier contents.
        /// </summary>
        public static void ReadMemory(int nAddr, byte[] aBuf)
        {
            IntPtr ip = (IntPtr)nAddr;
            int nLen = aBuf.Length;

            try
            {
                Marshal.Copy(ip, aBuf, 0, nLen);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Writes s as UTF-16, then a two-byte zero terminator. For "ab", four bytes go at nMemPtr
        /// and the terminator at nMemPtr + 4.
        /// </summary>
        public static void SetMemText(string s, int nMemPtr)
        {
            byte[] buf = Encoding.Unicode.GetBytes(s);
            WriteMemory(nMemPtr, buf);

            int ptr1 = nMemPtr + buf.Length;
            byte[] byEnd = new byte[2];
            WriteMemory(ptr1, byEnd);
        }

        /// <summary>
        /// Decodes all nMaxLen bytes as ASCII without stopping at a terminator, so trailing zero
        /// bytes appear as '\0' characters in the result.
        /// </summary>
        public static string GetMemText(int nMemPtr, int nMaxLen = 128)
        {
            byte[] buf = new byte[nMaxLen];
            ReadMemory(nMemPtr, buf);
            return Encoding.ASCII.GetString(buf);
        }

        #endregion // Memory

        #region XML

        // srl obj to file
        public static bool ObjToXmlFile<T>(T obj, string sXmlFile)
        {
            // An empty prefix mapped to an empty namespace stops the serializer from emitting its
            // default xsi and xsd declarations.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            // Uses the runtime type, so a derived object is serialized with its own fields. This
            // line runs before the try, so a null obj throws instead of returning false.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());

            try
            {
                // Overwrites any existing file with UTF-16 text, the encoding XmlFileToObj reads
                // with.
                using (StreamWriter writer = new StreamWriter(sXmlFile, false, System.Text.Encoding.Unicode))
                {
                    serializer.Serialize(writer, obj, ns);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // File to obj
        public static T XmlFileToObj<T>(string sXmlFile)
        {
            // A missing or malformed file returns default(T), which is null for reference types.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            T obj = default(T);

            try
            {
                using (StreamReader reader = new StreamReader(sXmlFile, System.Text.Encoding.Unicode))
                {
                    obj = (T)serializer.Deserialize(reader);
                }

                return obj;
            }
            catch (Exception)
            {
                return obj;
            }
        }


        #endregion // XML
    }
}
