/*
 * Reads a line-oriented key/value text file into a Hashtable and writes it back in the order its
 * lines were read. The constructor loads at once. load splits each line into a key and a value,
 * and Add records each key in a parallel list, because a Hashtable alone keeps no order. Keys
 * returns that list and save walks it. Comment and blank lines are stored under keys made with '#'
 * characters, so they survive a load and save round trip.
 */
using System;
using System.Collections;
using System.IO;

namespace DorriVan.CL
{
    class FileProperties : Hashtable
    {
        /// <summary>
        /// Keys in the order they were passed to Add. Keys returns this list and save iterates it,
        /// so lines come back in file order.
        /// </summary>
        private ArrayList keys = new ArrayList();
        // 配置文件路径
        private String fileName = String.Empty;

        //构造方法 获取文件名
        public FileProperties(String fileName)
        {
            this.setFileName(fileName);
            this.load(fileName);
        }

        //文件名设置
        private void setFileName(String filePath)
        {
            this.fileName = filePath;
        }

        //添加键值对添加 修改，注释行
        public override void Add(Object key, Object value)
        {
            // base.Add runs first, so a duplicate key throws from Hashtable before it is recorded
            // here. A file that repeats a non-comment key therefore fails to load.
            base.Add(key, value);
            this.keys.Add(key);
        }

        public override ICollection Keys
        {
            get
            {
                return this.keys;
            }
        }


        ///<summary>
        ///装载配置文件
        ///<para>
        ///记忆本文件 filePath 路径
        ///编码 utf-8 比如
        ///#comment
        ///test1=记事本
        ///test2=hello
        ///</para>
        ///</summary>
        public void load(String filePath)
        {
            char[] chars = new char[1024];
            int len = 0;

            int l;
            int idx;
            char c;
            String line = String.Empty;
            bool precedesKeyValueSeparator;
            bool precedingBackslash;


            StreamReader sr = new StreamReader(filePath);
            try
            {
                while (sr.Peek() >= 0)
                {
                    line = sr.ReadLine();
                    l = line.Length;
                    idx = 0;
                    len = l;
                    precedesKeyValueSeparator = false;
                    precedingBackslash = false;

                    // A comment line becomes a key holding the whole line, and the line is its value.
                    if (line.StartsWith("#"))
                        idx = line.Length;

                    // Finds where the key ends: the first '=', ':' or whitespace not escaped by a
                    // backslash. idx ends at the key length and len just past the stopping
                    // character. If nothing stops the scan, both equal the line length and the
                    // value is empty. Backslashes stay in the key as written.
                    while (idx < l)
                    {
                        c = line[idx];

                        if ((c == '=' || c == ':') && !precedingBackslash)
                        {
                            len = idx + 1;
                            precedesKeyValueSeparator = true;
                            break;
                        }

                        if ((c == ' ' || c == '\t' || c == '\f') && !precedingBackslash)
                        {
                            len = idx + 1;
                            break;
                        }

                        if (c == '\\')
                        {
                            // Toggling lets two backslashes escape each other, so only an odd run
                            // directly before a separator or space keeps that character in the
                            // key.
                            precedingBackslash = !precedingBackslash;
                        }
                        else
                        {
                            precedingBackslash = false;
                        }

                        idx++;
                    }

                    // Skips whitespace after the key and takes at most one '=' or ':' when the
                    // first loop stopped on whitespace. Example: for "a = b" the first loop stops
                    // at the space (idx 1, len 2), this loop takes '=' and the second space, and
                    // it stops at 'b' with len 4, giving key "a" and value "b".
                    while (len < l)
                    {
                        c = line[len];
                        if (c == ' ' || c == '\t' || c == '\f')
                        {
                            ;
                        }
                        else
                        {
                            if (!precedesKeyValueSeparator && (c == '=' || c == ':'))
                            {
                                precedesKeyValueSeparator = true;
                            }
                            else
                            {
                                break;
                            }
                        }
                        len++;
                    }

                    String key = line.Substring(0, idx);
                    String value = line.Substring(len, l - len);

                    // A blank line gives an empty key, which becomes "#" so it is handled like a
                    // comment.
                    if (key == "")
                        key += "#";

                    // Appending '#' until the key is free gives repeated comment or blank lines
                    // distinct keys ("#", "##", ...) instead of a Hashtable duplicate-key error.
                    while (key.StartsWith("#") && this.Contains(key))
                    {
                        key += "#";
                    }
                    // A comment or blank line keeps the whole line as its value, so that save
                    // writes it back as it was read.
                    if (key.StartsWith("#"))
                        value = line;
                    this.Add(key, value);
                }
            }
            finally
            {
                if (sr != null)
                    sr.Dispose();
            }


        }

        /**
         * 回写文件
         */
        public void save(String filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            FileStream fs = File.Create(filePath);
            StreamWriter sw = new StreamWriter(fs);
            String key;
            String value;
            foreach (Object rawKey in this.keys)
            {
                key = (String)rawKey;
                value = (String)this[key];
                // 配置文件注释行 直接读取行 写入
                if (key.StartsWith("#"))
                {
                    // A comment or blank line's value is the line itself.
                    sw.WriteLine(value);
                }
                else
                {
                    // Other entries are always written as key=value, whatever separator or spacing
                    // the source used, so "a : b" comes back as "a=b".
                    sw.WriteLine(key + "=" + value);
                }
            }
            sw.Close();
            fs.Close();
        }
    }
}
