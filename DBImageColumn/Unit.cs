using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Web.SessionState;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Xml.Serialization;
using Borland.Delphi;
using Borland.Delphi.System;
using StreamImage;
using DBImageColumn;

namespace DBImageColumn 
{
// ========================================================================
public class Unit 
{
   #region unit PdbImageColumn
   ///<summary>Static Class constructor, executed once
   ///    This is where the code exists for 'unit PdbImageColumn;'
   /// </summary>
   static Unit() 
   {
      // Runs the used units' static constructors first, in this order, so their state exists
      // before this unit's body.
      System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(
         Borland.Delphi.System.Unit).TypeHandle);
      System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(
         StreamImage.Unit).TypeHandle);
      // This unit's own body runs only after both dependencies above.
      DBImageColumn();
   }
   
   /// <summary>Compiled 'unit PdbImageColumn' code
   /// </summary>
   public static void DBImageColumn()
   {
   }
   #endregion
}
}
