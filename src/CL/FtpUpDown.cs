/*
 * Moves single files between the local disk and one FTP host, using the user name and password
 * given to the constructor. Upload and fileDownload each call Connect to build a fresh
 * FtpWebRequest in the shared reqFTP field. They then set its method and copy the data in
 * 2048-byte chunks, closing their streams in finally. fileDownloadNew and DisplayFileFromServer
 * instead fetch the whole file through WebClient and print it as text. Each Connect overwrites the
 * single reqFTP field, so one instance should not run two transfers at once.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DorriVan.CL
{
    class FtpUpDown
    {
        private string ftpServerIP;
        private string ftpUserID;
        private string ftpPassword;
        /// <summary>
        /// Holds the request from the latest Connect; each transfer sets its Method and options
        /// right after Connect, before asking for a stream or response.
        /// </summary>
        private FtpWebRequest reqFTP;
        /// <summary>
        /// 连接ftp
        /// </summary>
        /// <param name="path">FTP全路径</param>
        private void Connect(String path)
        {
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(path));
            // Binary mode sends bytes unchanged, with no line-ending conversion, and UsePassive
            // false selects active mode, where the server opens the data connection back to this
            // machine.
            reqFTP.UseBinary = true;
            reqFTP.UsePassive = false;
            reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
        }
        /// <param name="ftpServerIP">ftp服务器IP</param>
        /// <param name="ftpUserID"></param>
        /// <param name="ftpPassword"></param>
        public FtpUpDown(String ftpServerIP, String ftpUserID, String ftpPassword)
        {
            this.ftpServerIP = ftpServerIP;
            this.ftpUserID = ftpUserID;
            this.ftpPassword = ftpPassword;
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="filename"></param>
        public void Upload(string filename)
        {
            FileInfo fileInf = new FileInfo(filename);
            string uri = "ftp://" + ftpServerIP + "/" + fileInf.Name; //这里的fileInf.Name就是上传后的文件名（用本地文件名）
            Connect(uri); //连接
            // 默认为true，连接不会被关闭有，有时侯出于效率或其他考虑的问题，需要手动管理共享请求是否被关闭。易样，当请求结束时，最后也要释放请求的此属性
            // 设为false，告诉所有请求在完成后都关闭共享请势，不需要精细的管理
            reqFTP.KeepAlive = false;
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
            // 指定上传文件的大小
            reqFTP.ContentLength = fileInf.Length;
            // 指定缓冲区大小
            int buffLength = 2048;
            // 声明一个缓冲区。
            byte[] buff = new byte[buffLength];
            int contentLen;
            reqFTP.UseBinary = true; //二进制文件传输
            reqFTP.UsePassive = false; //建立一个主动连接
            // 打开一个文件流(System.IO.FileStream) 去读上传的文件
            FileStream fs = fileInf.OpenRead();
            // The file is opened before try, so finally closes it even when GetRequestStream
            // fails; strm is still null then and is skipped.
            Stream strm = null;
            // Read returns 0 only at end of file, and each pass writes just the bytes read, so a
            // last chunk of 500 bytes is written as 500, not 2048.
            try
            {
                // 把上传的文件写入流
                strm = reqFTP.GetRequestStream();
                //每次读文件流的2KB
                contentLen = fs.Read(buff, 0, buffLength);
                // 流内容没有结束
                while (contentLen != 0)
                {
                    // 把内容从file stream 写入 upload stream
                    strm.Write(buff, 0, contentLen);
                    // 每次读文件流的2KB
                    contentLen = fs.Read(buff, 0, buffLength);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // 关闭两个流: here, so that a failed upload leaves neither open.
                fs.Close();
                if (strm != null)
                    strm.Close();
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="localPath">本地保存路径</param>
        /// <param name="localFileName">本地保存文件名</param>
        /// <returns></returns>
        public bool fileDownload(string localPath, string localFileName)
        {
            // Becomes true only after the copy loop ends; any failure throws instead, so a caller
            // sees either true or an exception.
            bool flag = false;
            FtpWebResponse response = null;
            Stream ftpStream = null;
            FileStream outputStream = null;
            try
            {
                string uri = "ftp://" + ftpServerIP + "/" + localFileName;
                Connect(uri);//连接 
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile; //下载文件
                response = (FtpWebResponse)reqFTP.GetResponse();
                ftpStream = response.GetResponseStream();
                // localPath is joined by plain concatenation and must end with a separator;
                // "C:\in" + "a.txt" gives "C:\ina.txt". The local file is created or truncated
                // only once the server has answered with the file.
                outputStream = new FileStream(localPath + localFileName, FileMode.Create);
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = ftpStream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = ftpStream.Read(buffer, 0, bufferSize);
                }
                flag = true;
            }
            catch (Exception ex)
            {
                flag = false;
                // The message is kept and the original exception becomes InnerException, so
                // callers can still reach the WebException or IOException behind it.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // Closed in reverse order of opening; any of the three is still null when the
                // failure came before it was created.
                if (outputStream != null)
                    outputStream.Close();
                if (ftpStream != null)
                    ftpStream.Close();
                if (response != null)
                    response.Close();
            }
            return flag;
        }

        public bool fileDownloadNew(string localPath, string localFileName)
        {
            bool flag = false;
            try
            {
                string uri = "ftp://" + ftpServerIP + "/" + localFileName;
                Uri serverUri = new Uri(uri);
                flag = DisplayFileFromServer(serverUri);

            }
            catch (Exception ex)
            {
                flag = false;
                throw new Exception(ex.Message, ex);
            }
            return flag;
        }
        /// <summary>
        /// Returns false for a non-ftp scheme, and for a WebException, which is written to the
        /// console; the content is decoded as UTF-8 and only printed.
        /// </summary>
        public bool DisplayFileFromServer(Uri serverUri)
        {
            if (serverUri.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }
            WebClient request = new WebClient();
            request.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            try
            {
                // The whole file is loaded into memory in one call, unlike the 2048-byte loops
                // above.
                byte[] newFileData = request.DownloadData(serverUri.ToString());

                string fileString = System.Text.Encoding.UTF8.GetString(newFileData);
                Console.WriteLine(fileString);

            }
            catch (WebException e) { Console.WriteLine(e.ToString()); return false; }
            finally { request.Dispose(); }
            return true;
        }
    }
}
