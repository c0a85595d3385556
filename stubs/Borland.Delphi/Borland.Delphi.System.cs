// Stand-in for the Delphi for .NET runtime (Borland.Delphi.System), which no registry serves:
// only the members that this project calls.
using System;
using System.Collections;

namespace Borland.Delphi.System
{
  public delegate void _FinalizeHandler();

  public class Unit
  {
    private static readonly ArrayList FFinalizeProcs = new ArrayList();

    static Unit()
    {
      AppDomain.CurrentDomain.DomainUnload += RunFinalizeProcs;
      AppDomain.CurrentDomain.ProcessExit += RunFinalizeProcs;
    }

    public static void RegisterFinalizeProc(_FinalizeHandler Proc)
    {
      FFinalizeProcs.Add(Proc);
    }

    private static void RunFinalizeProcs(object Sender, EventArgs e)
    {
      while (FFinalizeProcs.Count > 0)
      {
        _FinalizeHandler Proc = (_FinalizeHandler)FFinalizeProcs[FFinalizeProcs.Count - 1];
        FFinalizeProcs.RemoveAt(FFinalizeProcs.Count - 1);
        Proc();
      }
    }
  }

  public class TObjectHelper
  {
    public static void Free(object Obj)
    {
      IDisposable Disposable = Obj as IDisposable;
      if (Disposable != null)
        Disposable.Dispose();
    }
  }
}
