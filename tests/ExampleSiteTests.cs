/*
 * Starts the example site's serve script on a free loopback port and polls Default.aspx until it
 * answers. It checks that the page holds one image per file in example/images plus one more. Each
 * ShowImageOnly link returns its picture once and the page on any later request. A non-numeric id
 * also gets the page. Sixteen threads then load the page and every picture repeatedly, with no
 * request failing. The finally block stops the server's whole process group.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class ExampleSiteTests
{
  [Fact]
  public void ServesEachPictureOnceBesideThePage()
  {
    string Site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example"));
    // Port 0 lets the system pick an unused port; the listener is stopped right away so the serve
    // script can bind that port through PORT.
    TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
    Listener.Start();
    int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
    Listener.Stop();
    // Running through setsid makes serve lead a new process group whose id is its pid, which the
    // negative id in the finally block targets.
    ProcessStartInfo Info = new ProcessStartInfo("setsid", Path.Combine(Site, "serve"));
    Info.UseShellExecute = false;
    Info.RedirectStandardOutput = true;
    Info.RedirectStandardError = true;
    Info.EnvironmentVariables["PORT"] = Port.ToString();
    StringBuilder Log = new StringBuilder();
    Process Serve = Process.Start(Info);
    // Output and error lines arrive on separate threads, hence the lock; the collected log is
    // shown if the server never answers.
    Serve.OutputDataReceived += (Sender, e) => { lock (Log) Log.AppendLine(e.Data); };
    Serve.ErrorDataReceived += (Sender, e) => { lock (Log) Log.AppendLine(e.Data); };
    Serve.BeginOutputReadLine();
    Serve.BeginErrorReadLine();
    try
    {
      string Base = "http://127.0.0.1:" + Port;
      string PageUrl = Base + "/Default.aspx";
      string Page = null;
      for (int Try = 0; Page == null; Try++)
        try
        {
          Page = new WebClient().DownloadString(PageUrl);
        }
        catch (WebException)
        {
          // Fails once serve has exited or on try 240, so the wait lasts about 240 × 500 ms, two
          // minutes.
          Assert.False(Serve.HasExited || Try == 240, "example/serve did not answer:\n" + Log);
          Thread.Sleep(500);
        }
      string[] Files = Directory.GetFiles(Path.Combine(Site, "images"));
      // Ordinal order is expected to match the order in which the page numbers its pictures.
      Array.Sort(Files, StringComparer.Ordinal);
      Assert.Equal(Files.Length + 1, Regex.Matches(Page, "<img ").Count);
      MatchCollection Sources = Regex.Matches(Page, "src=\"(/Default.aspx\\?ShowImageOnly=[0-9]+)\"");
      Assert.Equal(Files.Length + 1, Sources.Count);
      for (int Idx = 0; Idx < Sources.Count; Idx++)
      {
        WebClient Client = new WebClient();
        string Url = Base + Sources[Idx].Groups[1].Value;
        // The extra image wraps around: with 3 files, sources 0–3 map to files 0, 1, 2, 0.
        Assert.Equal(File.ReadAllBytes(Files[Idx % Files.Length]), Client.DownloadData(Url));
        Assert.Equal("image", Client.ResponseHeaders["Content-Type"]);
        // A second request for the same URL yields the page instead of the bytes, so each picture
        // is served only once.
        Assert.Contains("<table", Client.DownloadString(Url));
      }
      Assert.Contains("<table", new WebClient().DownloadString(PageUrl + "?ShowImageOnly=x"));
      int Failures = 0;
      Thread[] Users = new Thread[16];
      // Lets all 16 threads keep a connection to the host at once instead of queuing.
      ServicePointManager.DefaultConnectionLimit = Users.Length;
      for (int Idx = 0; Idx < Users.Length; Idx++)
      {
        Users[Idx] = new Thread(() =>
        {
          for (int Count = 0; Count < 40; Count++)
            try
            {
              WebClient Client = new WebClient();
              foreach (Match Source in Regex.Matches(Client.DownloadString(PageUrl), "src=\"([^\"]+)\""))
                Client.DownloadData(Base + Source.Groups[1].Value);
            }
            catch (WebException)
            {
              // Failures is shared by all threads, so it is counted atomically; 16 × 40 rounds
              // each fetch the page and every src it lists.
              Interlocked.Increment(ref Failures);
            }
        });
        Users[Idx].Start();
      }
      foreach (Thread User in Users)
        User.Join();
      Assert.Equal(0, Failures);
    }
    finally
    {
      Process.Start("kill", "-TERM -- -" + Serve.Id).WaitForExit();
      Serve.WaitForExit();
    }
  }
}
