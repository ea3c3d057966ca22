using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HSPI_ISYInsteon.Tests
{
    /// <summary>The lines a stand-in program prints, and a way to wait for one.</summary>
    public sealed class Output
    {
        private readonly List<string> lines = new List<string>();

        internal void Add(string line)
        {
            if (line == null)
                return;
            lock (lines)
            {
                lines.Add(line);
                Monitor.PulseAll(lines);
            }
        }

        /// <summary>Position after the lines seen so far.</summary>
        public int Mark
        {
            get { lock (lines) return lines.Count; }
        }

        public string Text
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        /// <summary>The lines from a position on.</summary>
        public List<string> Since(int from)
        {
            lock (lines)
                return lines.GetRange(from, lines.Count - from);
        }

        /// <summary>The first line at or after from that matches, waiting up to seconds for it.</summary>
        public Match Wait(string pattern, int from = 0, int seconds = 60)
        {
            Regex re = new Regex(pattern);
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (lines)
            {
                for (int i = from; ; i++)
                {
                    while (i >= lines.Count)
                    {
                        TimeSpan left = end - DateTime.Now;
                        if (left <= TimeSpan.Zero)
                            throw new Xunit.Sdk.XunitException("No line matched /" + pattern + "/ within " + seconds + " s. Output:\n" + string.Join("\n", lines.GetRange(Math.Max(0, lines.Count - 60), Math.Min(60, lines.Count))));
                        Monitor.Wait(lines, left);
                    }
                    Match m = re.Match(lines[i]);
                    if (m.Success)
                        return m;
                }
            }
        }

        /// <summary>Whether a line at or after from matches.</summary>
        public bool Has(string pattern, int from = 0)
        {
            Regex re = new Regex(pattern);
            return Since(from).Exists(l => re.IsMatch(l));
        }
    }

    /// <summary>A stand-in program run with mono, taking typed commands.</summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly Output Out = new Output();

        public StandIn(string exe, string args, string folder)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => Out.Add(e.Data);
            process.ErrorDataReceived += (s, e) => Out.Add(e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Types a command; returns the output position before it.</summary>
        public int Send(string command)
        {
            int mark = Out.Mark;
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return mark;
        }

        /// <summary>Types a command and waits for its answer.</summary>
        public Match Ask(string command, string answer, int seconds = 60)
        {
            return Out.Wait(answer, Send(command), seconds);
        }

        public bool Exited(int seconds)
        {
            return process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.StandardInput.WriteLine("quit");
                    process.StandardInput.Flush();
                    if (!process.WaitForExit(20000))
                        process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A house as a user runs it: the ISY stand-in with its house file and admin/admin, and the
    /// HomeSeer stand-in (which starts the plug-in) in a folder of its own.
    /// </summary>
    public sealed class House : IDisposable
    {
        public const string Connected = "Device record verification complete";
        public readonly int IsyPort = FreePort();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "isyhouse-" + Guid.NewGuid().ToString("N"));
        public StandIn Isy, HS;

        public House(string heartbeat = "20")
        {
            Directory.CreateDirectory(Folder);
            Isy = new StandIn("ISY.exe", IsyPort + " admin admin " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "house.xml") + " " + heartbeat, Folder);
            Isy.Out.Wait("listening on 127.0.0.1:" + IsyPort);
        }

        /// <summary>Starts the HomeSeer stand-in and waits for InitIO.</summary>
        public StandIn StartHomeSeer(string args = "")
        {
            HS = new StandIn("HomeSeerHost.exe", args, Folder);
            HS.Out.Wait("InitIO returned");
            return HS;
        }

        /// <summary>Posts the Options form as a user would and waits for the devices.</summary>
        public void Connect(string user = "admin", string password = "admin", string options = "")
        {
            int mark = HS.Send("post ISYInsteon_config id=save_options&IPAddress=127.0.0.1:" + IsyPort + "&Username=" + user + "&Password=" + password + options);
            HS.Out.Wait(Connected, mark, 120);
        }

        /// <summary>Quits the HomeSeer stand-in (the plug-in shuts down) and starts it again.</summary>
        public void RestartHomeSeer(string args = "")
        {
            HS.Dispose();
            StartHomeSeer(args);
        }

        /// <summary>The devices the HomeSeer stand-in lists: ref to the listing line.</summary>
        public Dictionary<int, string> Devices()
        {
            int mark = HS.Send("devices");
            HS.Send("status");
            HS.Out.Wait("^status:", mark);
            Dictionary<int, string> devices = new Dictionary<int, string>();
            foreach (string line in HS.Out.Since(mark))
            {
                Match m = Regex.Match(line, "^device (\\d+) \"");
                if (m.Success)
                    devices[int.Parse(m.Groups[1].Value)] = line;
            }
            return devices;
        }

        /// <summary>The ref of the device whose listing matches.</summary>
        public int Device(string pattern)
        {
            foreach (KeyValuePair<int, string> d in Devices())
                if (Regex.IsMatch(d.Value, pattern))
                    return d.Key;
            throw new Xunit.Sdk.XunitException("No device matches " + pattern);
        }

        public void Dispose()
        {
            if (HS != null)
                HS.Dispose();
            Isy.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
