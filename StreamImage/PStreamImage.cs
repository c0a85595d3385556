/*
 * Holds image bytes in memory so a page can show a streamed image through an ordinary URL. At run
 * time, ReadFromStream copies the bytes into an entry with a random ID on the shared
 * StreamImageControl and points ImageUrl back at the current page with that ID in the query.
 * TSIModule checks every incoming request at BeginRequest and hands it to RenderEvent, which
 * writes the matching bytes, drops the entry and ends the request. In the designer, the bytes go
 * to a temp file instead.
 */
namespace StreamImage {
  
  using System;
  using System.IO;
  using System.Web;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.ComponentModel;
  using System.Security.Cryptography;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using Borland.Delphi.System;
  
  public class Unit {
    public const string _imageRenderQuery = "ShowImageOnly";
    /// <summary>
    /// The static constructor creates this shared instance and registers Finalization to free it.
    /// </summary>
    public static TStreamImageControl StreamImageControl;
    
    static Unit()
    {
      Borland.Delphi.System.Unit.RegisterFinalizeProc(new _FinalizeHandler(Finalization));
      StreamImage();
    }
    
    public static void Finalization()
    {
      StreamImageControl.Free();
    }
    
    public static void StreamImage()
    {
      StreamImageControl = new TStreamImageControl();
    }
  }
  
  public class TStreamImageControl
  {
    private ArrayList FRequestsArray;
    private int FRequestCounterLast;
    private static readonly RandomNumberGenerator FRandom = new RNGCryptoServiceProvider();
    /// <summary>
    /// An entry older than this is pruned the next time an image is registered.
    /// </summary>
    private static readonly TimeSpan FRequestLifetime = TimeSpan.FromMinutes(5);
    
    private int NewRequestID()
    {
      byte[] Bytes = new byte[sizeof(int)];
      int ID;
      bool InUse;
      
      do
      {
        FRandom.GetBytes(Bytes);
        // Clearing the sign bit keeps IDs non-negative, so the -1 from a failed parse never
        // matches; for example, -5 becomes 2147483643.
        ID = BitConverter.ToInt32(Bytes, 0) & Int32.MaxValue;
        InUse = false;
        // Draws again while any pending entry already uses the ID.
        foreach (TStreamImageRequest Existing in FRequestsArray)
          if (Existing.RequestID == ID)
          {
            InUse = true;
            break;
          }
      }
      while (InUse);
      return ID;
    }
    
    /// <summary>
    /// Synchronized locks this instance, so registering and rendering never change the shared list
    /// at the same time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected internal string RegisterRequest(MemoryStream InStream, HttpRequest HttpReq)
    {
      string Result = null;
      TStreamImageRequest Request = null;
      
      Request = new TStreamImageRequest();
      Request.RequestStream = new MemoryStream();
      // Copies the bytes into a stream the entry owns.
      InStream.WriteTo(Request.RequestStream);
      Request.RequestTime = DateTime.UtcNow;
      // Entries are appended in time order, so expired ones sit at the front and the loop stops at
      // the first fresh one; one registered at 10:00 is dropped by a registration at 10:06.
      while ((FRequestsArray.Count > 0) && ((FRequestsArray[0] as TStreamImageRequest).RequestTime + FRequestLifetime < Request.RequestTime))
        FRequestsArray.RemoveAt(0);
      Request.RequestID = NewRequestID();
      FRequestsArray.Add(Request);
      // Yields for example "/default.aspx?ShowImageOnly=123", which the module catches before the
      // page runs.
      Result = HttpReq.Url.LocalPath + "?" + Unit._imageRenderQuery + "=" + Request.RequestID.ToString();
      ++FRequestCounterLast;
      return Result;
    }
    
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected internal void RenderEvent(HttpContext Context)
    {
      TStreamImageRequest CurRequest = null;
      int RequestID = 0;
      
      try
      {
        // A missing or non-numeric value falls to -1, which no ID equals.
        RequestID = Int32.Parse(Context.Request[Unit._imageRenderQuery]);
      }
      catch (Exception)
      {
        RequestID = -1;
      }
      for (int Idx = 0; Idx < FRequestsArray.Count; Idx++)
        if ((FRequestsArray[Idx] as TStreamImageRequest).RequestID == RequestID)
        {
          CurRequest = (FRequestsArray[Idx] as TStreamImageRequest);
          break;
        }
      // With no match, nothing is written and normal page processing goes on.
      if (CurRequest != null)
      {
        Context.Response.ContentType = "image";
        CurRequest.RequestStream.WriteTo(Context.Response.OutputStream);
        CurRequest.RequestStream.Close();
        // Each image is served once, then removed.
        FRequestsArray.Remove(CurRequest);
        // Skips the rest of the pipeline so the page itself is not rendered after the image bytes.
        Context.ApplicationInstance.CompleteRequest();
      }
    }
    
    protected internal bool HaveRequestsWaiting()
    {
      return FRequestsArray.Count > 0;
    }
    
    public TStreamImageControl()
    {
      FRequestsArray = new ArrayList();
      FRequestCounterLast = 0;
    }
    
    public void Free()
    {
      TObjectHelper.Free(this);
    }
  }
  
  public class TStreamImageRequest
  {
    public MemoryStream RequestStream;
    public int RequestID;
    public DateTime RequestTime;
    
    public void Free()
    {
      TObjectHelper.Free(this);
    }
  }
  
  [ToolboxData("<{0}:TStreamImage runat=server></{0}:TStreamImage>")]
  public class TStreamImage : Image
  {
    internal bool FStreamAssigned;
    
    protected override void RenderContents(HtmlTextWriter Output)
    {
      base.RenderContents(Output);
      DesignTimeRegisterHttpModule();
    }
    
    public TStreamImage()
    {
      FStreamAssigned = false;
    }
    
    public void ReadFromStream(MemoryStream InStream)
    {
      string FName = null;
      FileStream F = null;
      
      // Design-time branch: writes a temp file named after the control ID and ignores any file
      // errors.
      if (Site != null)
      {
        FName = Path.GetTempPath() + ID + ".img";
        ImageUrl = FName;
        try
        {
          File.Delete(FName);
          F = new FileStream(FName, FileMode.CreateNew);
          InStream.WriteTo(F);
          F.Close();
        }
        catch (Exception)
        {
        }
      }
      else
      {
        if (Page == null)
          throw new Exception("TStreamImage.ReadFromStream: self.Page not initialized !");
        // Run-time branch needs Page to build the URL from the current request.
        ImageUrl = Unit.StreamImageControl.RegisterRequest(InStream, Page.Request);
      }
      FStreamAssigned = true;
    }
    
    public void DesignTimeRegisterHttpModule()
    {
    }

    [BrowsableAttribute(true)]
    public bool StreamAssigned
    {
      get
      {
        return FStreamAssigned;
      }
    }
  }
  
  public class TSIModule : IHttpModule
  {
    private void OnBegin(object Sender, EventArgs e)
    {
      HttpApplication App = null;
      
      App = Sender as HttpApplication;
      // Skips the locked lookup when nothing is waiting.
      if (Unit.StreamImageControl.HaveRequestsWaiting())
        Unit.StreamImageControl.RenderEvent(App.Context);
    }
    
    public void Init(HttpApplication Context)
    {
      Context.BeginRequest += OnBegin;
    }
    
    public void Dispose()
    {
    }
    
    public void Free()
    {
      TObjectHelper.Free(this);
    }
  }
}
