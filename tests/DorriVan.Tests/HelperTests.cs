/*
 * Tests helpers outside the screens: the private USB disk reader, FTP transfer, the licence file
 * rules, FileProperties and ArrayToDataSet. The disk test writes an image file and points the
 * native library at it through UDISK_IMAGE, set with libc's setenv. The FTP tests share one local
 * pyftpdlib server through FtpServer, a class fixture started before the first Ftp test and
 * disposed after the last. Every file goes into a fresh temporary folder, which the test deletes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using DorriVan.BL;
using DorriVan.CL;
using Xunit;

namespace DorriVan.Tests
{
    /// <summary>
    /// The first commit's helpers that no screen calls: the encrypted USB disk, FTP transfer, the
    /// licence file's rules, the settings file and ArrayToDataSet.
    /// </summary>
    public class HelperTests
    {
        // The disk's library reads the process environment, which Environment.SetEnvironmentVariable
        // does not change on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Clears UDISK_IMAGE in the process environment, so the native library finds no image.
        /// </summary>
        [DllImport("libc")]
        private static extern int unsetenv(string name);

        private static string TempFolder()
        {
            // The path ends with a separator, so callers append file names by plain concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void The_USB_disk_checks_its_password_and_gives_its_private_data()
        {
            unsetenv("UDISK_IMAGE");
            // With no image configured, the reader cannot open the disk and reports failure before
            // any password check.
            Assert.Equal("获取私密盘信息失败！", new ReadDataFromUSB().CheckPsw("123456"));

            string payload = "税号:91350200|机器号:3|厦门某公司";
            // Four 512-byte blocks. Block 1 (offset 512) holds the payload's UTF-16 byte count as
            // UTF-16 text followed by '|'. Block 2 (offset 1024) holds the payload itself.
            byte[] disk = new byte[512 * 4];
            byte[] length = Encoding.Unicode.GetBytes(Encoding.Unicode.GetByteCount(payload) + "|");
            length.CopyTo(disk, 512);
            Encoding.Unicode.GetBytes(payload).CopyTo(disk, 1024);
            string image = TempFolder() + "udisk.img";
            File.WriteAllBytes(image, disk);
            // Must be set before ReadDataFromUSB is built and its methods run, because the library
            // reads the image path from the environment.
            setenv("UDISK_IMAGE", image, 1);
            try
            {
                ReadDataFromUSB usb = new ReadDataFromUSB();
                // The first use gives the disk its default password, so another one is refused.
                Assert.Equal("密码不正确！", usb.CheckPsw("123456"));
                // The first check creates image + ".pwd" holding the default password. Overwriting
                // that file with "123456" gives the test a known password.
                Assert.True(File.Exists(image + ".pwd"));
                File.WriteAllText(image + ".pwd", "123456");
                Assert.Equal("密码不正确！", usb.CheckPsw("654321"));
                Assert.Equal("", usb.CheckPsw("123456"));
                Assert.Equal(payload, usb.GetData());
                // The older layout: the text from block 2 on, ended by '*'.
                Encoding.Unicode.GetBytes("旧数据*").CopyTo(disk, 1024);
                File.WriteAllBytes(image, disk);
                Assert.Equal("旧数据", usb.GetData1());
            }
            finally
            {
                unsetenv("UDISK_IMAGE");
                Directory.Delete(Path.GetDirectoryName(image), true);
            }
        }

        /// <summary>A real FTP server on this machine, Debian's pyftpdlib, for the FTP tests.</summary>
        public sealed class FtpServer : IDisposable
        {
            /// <summary>
            /// The server root: uploads land here and downloads are read from here.
            /// </summary>
            public readonly string Folder = TempFolder();
            public readonly string Address;
            private readonly Process server;

            public FtpServer()
            {
                // Binds port 0 so the system picks a free port, then releases it for the server to
                // use.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Address = "127.0.0.1:" + port;
                // -w grants write access, so uploads are allowed for user dorri with password
                // secret.
                server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                    "-m pyftpdlib -i 127.0.0.1 -p " + port + " -u dorri -P secret -d " + Folder + " -w") { RedirectStandardError = true });
                // Standard error is read asynchronously and discarded, so the child cannot block
                // on a full pipe.
                server.ErrorDataReceived += (sender, e) => { };
                server.BeginErrorReadLine();
                // Tries to connect up to 100 times, 100 ms apart, so the server has about 10
                // seconds to start before the constructor throws.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", port))
                            return;
                    }
                    catch (SocketException)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                throw new InvalidOperationException("the FTP server did not start");
            }

            public void Dispose()
            {
                // Kills the server and waits for it to exit before deleting its folder, so no open
                // handle can get in the way of the delete.
                server.Kill();
                server.WaitForExit();
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>
        /// IClassFixture makes xUnit build one FtpServer for both tests in this class and pass the
        /// same instance to each constructor.
        /// </summary>
        public class Ftp : IClassFixture<FtpServer>
        {
            private readonly FtpServer server;

            public Ftp(FtpServer server)
            {
                this.server = server;
            }

            [Fact]
            public void Files_go_up_and_come_back_down()
            {
                string local = TempFolder();
                File.WriteAllText(local + "invoices.xml", "<Kp>发票</Kp>");
                FtpUpDown ftp = new FtpUpDown(server.Address, "dorri", "secret");
                ftp.Upload(local + "invoices.xml");
                Assert.Equal("<Kp>发票</Kp>", File.ReadAllText(server.Folder + "invoices.xml"));

                string back = TempFolder();
                Assert.True(ftp.fileDownload(back, "invoices.xml"));
                Assert.Equal("<Kp>发票</Kp>", File.ReadAllText(back + "invoices.xml"));

                // fileDownloadNew and DisplayFileFromServer write the file's text to the console,
                // so output is captured and the original writer is restored in finally for later
                // tests.
                TextWriter console = Console.Out;
                StringWriter printed = new StringWriter();
                Console.SetOut(printed);
                try
                {
                    Assert.True(ftp.fileDownloadNew(back, "invoices.xml"));
                    Assert.True(ftp.DisplayFileFromServer(new Uri("ftp://" + server.Address + "/invoices.xml")));
                }
                finally
                {
                    Console.SetOut(console);
                }
                // Expects exactly two non-empty lines, one from each call, each holding the file's
                // content.
                Assert.Equal(new[] { "<Kp>发票</Kp>", "<Kp>发票</Kp>" }, printed.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
                Directory.Delete(local, true);
                Directory.Delete(back, true);
            }

            [Fact]
            public void Transfers_refuse_a_wrong_password_and_a_URI_that_is_not_ftp()
            {
                File.WriteAllText(server.Folder + "settings.txt", "a=1");
                string back = TempFolder();
                // A wrong password throws on download; a non-ftp scheme and a missing file both
                // make DisplayFileFromServer return false rather than throw.
                Assert.Throws<Exception>(() => new FtpUpDown(server.Address, "dorri", "wrong").fileDownload(back, "settings.txt"));
                Assert.False(new FtpUpDown(server.Address, "dorri", "secret").DisplayFileFromServer(new Uri("http://" + server.Address + "/settings.txt")));
                Assert.False(new FtpUpDown(server.Address, "dorri", "secret").DisplayFileFromServer(new Uri("ftp://" + server.Address + "/missing.txt")));
                // A refused upload leaves the local file closed.
                File.WriteAllText(back + "invoices.xml", "<Kp/>");
                Assert.Throws<WebException>(() => new FtpUpDown(server.Address, "dorri", "wrong").Upload(back + "invoices.xml"));
                // Opening with FileShare.None succeeds only if Upload closed its read of the file
                // after the WebException.
                new FileStream(back + "invoices.xml", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                Directory.Delete(back, true);
            }
        }

        [Fact]
        public void The_licence_rules_behind_the_decoder()
        {
            SecurityUtil util = new SecurityUtil();
            // The name is "CYRITRO_", then the third argument, the first, and the second padded to
            // three digits, joined by '_' and ending ".DAT".
            Assert.Equal("CYRITRO_10000123_913502_005.DAT", util.getIdentityFileName("913502", 5, "10000123"));

            DateTime today = new DateTime(2026, 12, 14);
            // The licence text holds colon-separated fields: number, tax code, machine number and
            // expiry. Validation must fail on a different tax code and on an expiry one day before
            // today.
            Assert.True(util.validate("10000123:913502:5:2027-01-01", "10000123", "913502", 5, today));
            Assert.False(util.validate("10000123:913502:5:2027-01-01", "10000123", "913599", 5, today));
            Assert.False(util.validate("10000123:913502:5:2026-12-13", "10000123", "913502", 5, today));
            Assert.Equal(new DateTime(2027, 1, 1), util.getExpiryDate("10000123:913502:5:2027-01-01", "913502", 5, "10000123"));

            string folder = TempFolder();
            string licence = folder + "CYRITRO_10000123_913502_005.DAT";
            File.WriteAllText(licence, "licence");
            string installed = TempFolder();
            // Copies the file under its own name into the target folder. A missing target folder
            // or a missing source throws FileNotFoundException.
            util.installAuthenticFile(installed, licence);
            Assert.Equal("licence", File.ReadAllText(installed + "CYRITRO_10000123_913502_005.DAT"));
            Assert.Throws<FileNotFoundException>(() => util.installAuthenticFile(folder + "missing" + Path.DirectorySeparatorChar, licence));
            Assert.Throws<FileNotFoundException>(() => util.installAuthenticFile(installed, folder + "missing.DAT"));
            Directory.Delete(folder, true);
            Directory.Delete(installed, true);

            // Without a valid registration, getExpiryDate throws a plain Exception with the
            // unregistered message.
            Exception e = Assert.Throws<Exception>(() => new SystemReg().getExpiryDate("913502", "123", 5));
            Assert.Equal("系统没有注册或注册无效。", e.Message);
        }

        [Fact]
        public void The_settings_file_keeps_its_lines_and_saves_a_changed_value()
        {
            string file = TempFolder() + "settings.properties";
            // Keys are separated from values by '=', ':' or a space, with spaces around the
            // separator allowed. The comment lines, including a repeated one, and the blank lines
            // are also kept.
            File.WriteAllLines(file, new[] { "# 配置", "server=127.0.0.1", "", "user:dorri", "path C:\\in", "", "# 配置", "mode = active" });
            FileProperties settings = new FileProperties(file);
            Assert.Equal("dorri", settings["user"]);
            Assert.Equal("C:\\in", settings["path"]);
            Assert.Equal("active", settings["mode"]);

            settings["user"] = "admin";
            settings.save(file);
            // Saving writes every pair as key=value in its first place and keeps the comments and
            // blank lines where they were.
            Assert.Equal(new[] { "# 配置", "server=127.0.0.1", "", "user=admin", "path=C:\\in", "", "# 配置", "mode=active" }, File.ReadAllLines(file));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void Objects_become_a_table_of_their_properties()
        {
            DOInvoiceItem[] items =
            {
                new DOInvoiceItem { Sequence = 1, ItemName = "甲", Spec = "A", Unit = "个", Money = 100 },
                new DOInvoiceItem { Sequence = 2, ItemName = "乙", Spec = "", Unit = "个", Money = 20 }
            };
            DataSet set = ArrayToDataSet.ObjectArrayToDataSet(items);
            DataTable table = Assert.Single(set.Tables.Cast<DataTable>());
            // One column per public property of DOInvoiceItem and one row per object, with values
            // kept as their property types: Money reads back as a double.
            Assert.Equal(typeof(DOInvoiceItem).GetProperties().Length, table.Columns.Count);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("乙", table.Rows[1]["ItemName"]);
            Assert.Equal(100.0, table.Rows[0]["Money"]);
            // An empty array gives null, not an empty DataSet.
            Assert.Null(ArrayToDataSet.ObjectArrayToDataSet(new object[0]));
        }
    }
}
