/*
 * Checks the VideoShow application by reading its source, XAML and config files from the solution
 * tree, and by calling private handlers directly. The source checks run regexes over every .cs or
 * .xaml file in the listed project folders, so only keys written as literals are seen. The USB
 * test invokes WndProc by reflection with fixed message values. The HTTP test waits on its
 * listener event for each failing URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using PritaZa.UsbDevice;
using Xunit;

namespace VideoShow.Tests
{
    // VideoShow 主程序：语言字典、app.ini / App.config 与代码读取的键一致，USB 插拔消息，异步 HTTP 请求的失败
    public class VideoShowTests
    {
        private static readonly string Root = FindRoot();
        private static readonly string Src = Path.Combine(Root, "VideoShow");

        private static string FindRoot()
        {
            // Walks up from the test output folder one parent at a time. VideoShow.slnx must sit
            // in some ancestor folder for the walk to stop.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "VideoShow.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        // VideoShow.exe 运行的代码（VideoShow2 有自己的配置）
        private static IEnumerable<string> Sources(params string[] patterns)
        {
            // Files under any obj directory are dropped, and each remaining file is returned as
            // its whole text.
            return new[] { "VideoShow", "CameraUILib", "CamHelper", "CameraControl", "PritaZa", "ZalmeVo", "MediaDevice" }.Select(d => Path.Combine(Root, d))
                .SelectMany(d => patterns.SelectMany(p => Directory.GetFiles(d, p, SearchOption.AllDirectories)))
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .Select(File.ReadAllText);
        }

        private static HashSet<string> Matches(string pattern, params string[] files)
        {
            // Only group 1 of each match is kept, so every pattern passed in must capture the key
            // in its first group. Duplicates found across files collapse in the set.
            return new HashSet<string>(Sources(files).SelectMany(t => Regex.Matches(t, pattern).Select(m => m.Groups[1].Value)));
        }

        [Fact]
        public void Language_dictionaries_hold_every_key_the_code_asks_for()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // App.xaml 合并的字典与 setLanguage 换上的字典都要在
            var app = File.ReadAllText(Path.Combine(Src, "App.xaml"));
            var main = File.ReadAllText(Path.Combine(Src, "MainWindow.xaml.cs"));
            // The dictionary merged in App.xaml and those named as "/lang/..." strings in
            // MainWindow.xaml.cs are pooled, and exactly two distinct paths are expected.
            var merged = Regex.Match(app, "Source=\"(/lang/[^\"]+)\"").Groups[1].Value;
            var dicts = Regex.Matches(main, "\"(/lang/[^\"]+)\"").Select(m => m.Groups[1].Value).Append(merged).Distinct().ToList();
            Assert.Equal(2, dicts.Count);

            // Keys asked for in code are string literals starting with Lang. or Gemotry.; keys
            // asked for in XAML also come from DynamicResource and StaticResource references.
            var asked = Matches("\"((?:Lang|Gemotry)\\.[A-Za-z.]+)\"", "*.cs", "*.xaml");
            asked.UnionWith(Matches("(?:Dynamic|Static)Resource (Lang\\.[A-Za-z.]+)", "*.xaml"));
            // Naming one key known to be in use shows that the regexes match anything at all.
            Assert.Contains("Gemotry.EnvironmentCheck.Version", asked);
            foreach (var dict in dicts)
            {
                // Dictionary paths start with /lang/, so appending one to Src gives its file under
                // the VideoShow folder. ToDictionary throws on a repeated x:Key, so a duplicate
                // key also fails the test.
                var keys = XDocument.Load(Src + dict).Root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e);
                Assert.DoesNotContain(asked, k => !keys.ContainsKey(k));
                // Gemotry. keys must be Geometry elements, and Lang. keys must have non-blank
                // text.
                Assert.All(keys.Where(k => k.Key.StartsWith("Gemotry.")), k => Assert.Equal("Geometry", k.Value.Name.LocalName));
                Assert.All(keys.Where(k => k.Key.StartsWith("Lang.")), k => Assert.False(string.IsNullOrWhiteSpace(k.Value.Value)));
            }
        }

        [Fact]
        public void AppIni_and_AppConfig_hold_the_keys_that_are_read()
        {
            // app.ini：只读不写的键要随程序提供
            var read = Matches("Get[Ii]n[Ii]Value\\((?:\"app\", *)?\"(\\w+)\"\\)", "*.cs");
            // Both patterns accept either capitalisation of Ini, an optional "app" section
            // argument, and a literal word key. A key that code writes before it reads it need not
            // ship in app.ini.
            var written = Matches("Set[Ii]n[Ii]Value\\((?:\"app\", *)?\"(\\w+)\"", "*.cs");
            // Keys of the [app] section are taken from the lines after its header up to the next
            // "[" header, using the trimmed text before "=".
            var ini = File.ReadAllLines(Path.Combine(Src, "app.ini")).SkipWhile(l => l.Trim() != "[app]").Skip(1)
                .TakeWhile(l => !l.StartsWith("[")).Where(l => l.Contains('=')).Select(l => l.Split('=')[0].Trim());
            Assert.Contains("rectangle", read);
            // Every key that is read must be either written by code or present in app.ini.
            Assert.Empty(read.Except(written).Except(ini));

            // App.config：代码读取的 appSettings 都在，地址都指向本机
            var settings = XDocument.Load(Path.Combine(Src, "App.config")).Descendants("appSettings").Elements("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            // Keys read through SelectConfig and through AppSettings["..."] indexers are both
            // collected.
            var keys = Matches("SelectConfig\\(\"(\\w+)\"\\)", "*.cs");
            keys.UnionWith(Matches("AppSettings\\[\"(\\w+)\"\\]", "*.cs"));
            Assert.Contains("videoUrl", keys);
            Assert.DoesNotContain(keys, k => !settings.ContainsKey(k));
            // Every appSettings value must parse as an absolute URI whose host is 127.0.0.1. A
            // value that is not a URI throws instead.
            Assert.All(settings.Values, v => Assert.Equal("127.0.0.1", new Uri(v).Host));
        }

        [Fact]
        public void Usb_device_messages_become_insert_and_remove()
        {
            var service = new UsbDeviceUpdatedService();
            var seen = new List<DeviceUpdatedType>();
            service.DeviceUpdated += (s, e) => seen.Add(e.UsbUpdatedType);
            // WndProc is private, so it is invoked by reflection. The third argument carries the
            // event code, and the other arguments are zero handles and false.
            var wndProc = typeof(UsbDeviceUpdatedService).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // WM_DEVICECHANGE：DBT_DEVICEARRIVAL、DBT_DEVNODES_CHANGED（不报）、DBT_DEVICEREMOVECOMPLETE；其他消息不报
            foreach (var (msg, type) in new[] { (0x0219, 0x8000), (0x0219, 0x0007), (0x0219, 0x8004), (0x0010, 0x8000) })
            {
                wndProc.Invoke(service, new object[] { IntPtr.Zero, msg, new IntPtr(type), IntPtr.Zero, false });
            }
            // Only the arrival and remove-complete codes are reported, in that order. The same
            // arrival code sent with another message must be ignored.
            Assert.Equal(new[] { DeviceUpdatedType.DeviceInsert, DeviceUpdatedType.DeivceRemove }, seen);
        }

        [Fact]
        public void Async_request_tells_its_listener_when_it_fails()
        {
            // 连不上的端口、写错的地址、只连不答的服务器：监听者都收到空串
            var closed = new TcpListener(IPAddress.Loopback, 0);
            // Starting and then stopping this listener leaves a port that nothing listens on, so
            // connecting to it fails.
            closed.Start();
            closed.Stop();
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // silent accepts connections but never answers, so only the 1000 ms timeout can end
            // that request.
            silent.Start();
            try
            {
                foreach (var url in new[] { "http://" + closed.LocalEndpoint + "/", "not a url", "http://" + silent.LocalEndpoint + "/" })
                {
                    var helper = new HttpHelper();
                    var done = new ManualResetEventSlim();
                    string res = null;
                    helper.HttpResponseResultEvent += r => { res = r; done.Set(); };
                    // Completion is observed only through HttpResponseResultEvent, so done is
                    // waited on for up to 10 s whether the event fires during the call or later.
                    // Each failure must deliver an empty string.
                    helper.HttpRequestSync("GET", url, null, 1000, null);
                    Assert.True(done.Wait(10000), url);
                    Assert.Equal("", res);
                }
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
