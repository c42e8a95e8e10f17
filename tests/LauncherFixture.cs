/*
 * Gives each test its own launcher install and server. The constructor copies the sample server
 * tree into a temporary root and serves it over HTTP on a free loopback port. It then points
 * Application.dataPath at that root, writes the launcher's data config with the server's address,
 * and routes console output into Output. Tests change the served files with Write or Publish,
 * drive the engine loop through Run, and read results back through Shown, Output and Started.
 * Engine objects, the remote-config cache, Application.dataPath and the console are all static, so
 * tests in the assembly run one at a time and the engine is cleared both on creation and on
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalreRo.Host;
using RalreRo.Scripts.Common.Configs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalreRo.Tests
{
    /// <summary>
    /// Serves a temporary copy of the sample server on 127.0.0.1 to a temporary install root, and
    /// captures what the run prints.
    /// </summary>
    public sealed class LauncherFixture : IDisposable
    {
        /// <summary>An executable that writes its arguments to started.txt beside it.</summary>
        public const string Recorder = "#!/bin/sh\necho \"$*\" > \"$(dirname \"$0\")/started.txt\"\n";

        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Captured before the constructor redirects the console, so Dispose can put the original
        /// writer back.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        /// <summary>
        /// Created when the fixture is built. It holds the served tree under server, the launcher's
        /// data folder and whatever the launcher installs or starts; Dispose deletes all of it.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("launcher").FullName;
        public readonly StringWriter Output = new StringWriter();
        public string Served => Path.Combine(Root, "server");

        public LauncherFixture(string environment = "DEV", string patchLocation = "Patch")
        {
            // GameObject.Live and the posted queue are static, so objects and continuations left
            // by an earlier test are destroyed and dropped here.
            EngineLoop.Clear();
            // Clears the static remote-config cache through reflection, so each test fetches the
            // config from its own server instead of reusing the previous test's.
            typeof(LorvoroLauncherUIRemoteConfig).GetField("configInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var sample = Path.Combine(AppContext.BaseDirectory, "sample");
            // Latin-1 maps each byte to one character and back, so binary sample files such as
            // images reach the served copy unchanged.
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
                Write(Path.GetRelativePath(sample, file), File.ReadAllText(file, Encoding.Latin1));
            // Binding to port 0 lets the OS pick a free port; the probe is stopped once the number
            // is known, and the HttpListener then takes that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(baseUrl + "/");
            _listener.Start();
            // Serving runs on a pool thread, so requests are answered while the test thread runs
            // the engine loop.
            Task.Run(Serve);
            // Set before the config is written, because streamingAssetsPath is derived from
            // dataPath.
            Application.dataPath = Path.Combine(Root, "Launcher_Data");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Application.streamingAssetsPath).FullName, "launcher_data_config.json"),
                $"{{\"BaseUrl\":\"{baseUrl}\",\"ConfigRemoteLocation\":\"Config\",\"AssetRemoteLocation\":\"Assets\",\"GamePatchRemoteLocation\":\"{patchLocation}\"," +
                $"\"LauncherExeName\":\"Launcher\",\"GameExeName\":\"Game.sh\",\"CustomConfigEnv\":\"{environment}\"}}");
            // Synchronized because timer and update threads may write log lines while the main
            // loop does.
            Console.SetOut(TextWriter.Synchronized(Output));
        }

        /// <summary>
        /// Null means the label was never registered, for example when the scene that shows it has
        /// not been built yet.
        /// </summary>
        public string Shown(string label) => LauncherHost.Screen.TryGetValue(label, out var value) ? value() : null;

        /// <summary>
        /// Runs for twenty seconds by default. The result is true only if until held, or
        /// Application.Quit ended the loop, within that time.
        /// </summary>
        public bool Run(Action boot, Func<bool> until, double seconds = 20) => EngineLoop.Run(boot, until, seconds);

        /// <summary>
        /// The async body becomes an async void boot action whose continuations return through the
        /// loop's posted queue; the loop stops once done is set. Any exception in the body,
        /// including a failed Assert, is caught and rethrown on the test thread by Assert.Null.
        /// </summary>
        public void Run(Func<UniTask> body)
        {
            Exception error = null;
            var done = false;
            Run(async () =>
            {
                try { await body(); }
                catch (Exception e) { error = e; }
                done = true;
            }, () => done);
            Assert.Null(error);
        }

        /// <summary>Puts a file on the server and lists it in its folder's index.</summary>
        public void Publish(string folder, string path, string content)
        {
            // Stored under Patch/<folder>, the folder whose index.json is updated below.
            Write(Path.Combine("Patch", folder, path), content);
            var indexPath = Path.Combine(Served, "Patch", folder, "index.json");
            var index = JObject.Parse(File.ReadAllText(indexPath));
            ((JArray)index["Files"]).Where(f => (string)f["Path"] == path).ToList().ForEach(f => f.Remove());
            // Size and hash come from the same Latin-1 bytes that Write stores, so they match what
            // the server sends; Convert.ToHexString gives uppercase hex.
            var bytes = Encoding.Latin1.GetBytes(content);
            ((JArray)index["Files"]).Add(new JObject { ["Path"] = path, ["Size"] = bytes.Length, ["Hash"] = Convert.ToHexString(SHA256.HashData(bytes)) });
            File.WriteAllText(indexPath, index.ToString());
        }

        public void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Served, path)));
            File.WriteAllText(Path.Combine(Served, path), content, Encoding.Latin1);
        }

        public string Started(string folder)
        {
            var path = Path.Combine(Root, folder, "started.txt");
            // Polls up to 100 times at 50 ms, about five seconds, for the recorder to run; if the
            // file never appears, ReadAllText throws.
            for (var i = 0; i < 100 && !File.Exists(path); i++) Thread.Sleep(50);
            // An extra pause so the shell can finish writing after it creates the file.
            Thread.Sleep(50);
            // The recorder echoes its arguments joined by spaces, so a start with no arguments
            // reads back as an empty string.
            return File.ReadAllText(path).Trim();
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // The URL path maps straight onto the served tree, so a file that was deleted or
                // never written answers 404.
                var file = Path.Combine(Served, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file)) context.Response.OutputStream.Write(File.ReadAllBytes(file));
                else context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            EngineLoop.Clear();
            _listener.Stop();
            Console.SetOut(_console);
            Directory.Delete(Root, true);
        }
    }
}
