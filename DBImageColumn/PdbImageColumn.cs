/*
 * Adds a DataGrid column that shows each row's image from a byte-array field of the row's data
 * item. InitializeCell puts a TStreamImage in data-row cells and hooks its DataBinding event. When
 * binding fires, OnDataBindColumn finds the field named by DataField through TypeDescriptor and
 * loads its bytes into the image via a MemoryStream.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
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

namespace DBImageColumn 
{
// ========================================================================
public class TDBImageColumn: DataGridColumn 
{
   static TDBImageColumn()
   {
      // Runs Unit's static constructor first, which runs the Delphi runtime's and StreamImage's
      // class constructors.
      System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Unit).TypeHandle);
   }

   #region Property:DataField
   internal String FDataField;
   [Browsable(true)]
   public String DataField
   {
      get
      {
         return this.FDataField;
      }
      set
      {
         this.FDataField = value;
      }
   }
   #endregion
   
   #region Method:FindFieldDescriptor
   protected internal PropertyDescriptor FindFieldDescriptor(Object DataItem) {
      PropertyDescriptor Result;
      try 
      {
         // The second argument makes the name match case-insensitive; any exception from the
         // lookup yields null, which the caller reports as a missing field.
         Result = TypeDescriptor.GetProperties(DataItem).Find(FDataField, true);
      } 
      catch (Exception) 
      {
         Result = null;
      }
      return Result;
   }
   #endregion
   
   #region Method:OnDataBindColumn
   protected internal void OnDataBindColumn(Object sender, EventArgs e) {
      Object DataItem;
      TStreamImage Image = sender as TStreamImage;
      // An image that already has a stream is left as is and not reloaded.
      if (!Image.StreamAssigned) 
      {
         // The image sits in a cell whose naming container is the row's DataGridItem, holding the
         // bound record.
         DataItem = (Image.NamingContainer as DataGridItem).DataItem;
         PropertyDescriptor FieldDescriptor = FindFieldDescriptor(DataItem);
         if (FieldDescriptor == null)
         {
            throw new Exception("TDBImageColumn error: Field " + FDataField + " not found !");
         }
         else 
         {
            MemoryStream DataStream;
            byte[] bitmap = (FieldDescriptor.GetValue(DataItem) as byte[]);
            // A value that is not a byte array, such as DBNull, leaves the image empty instead of
            // throwing.
            if (bitmap == null)
               return;
            DataStream = new MemoryStream(bitmap);
            Image.ReadFromStream(DataStream);
            TObjectHelper.Free(DataStream);
         }
      }
   }
   #endregion
   
   #region Method:InitializeCell
   public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType) 
   {
      base.InitializeCell(cell, columnIndex, itemType);
      switch (itemType) {
         case ListItemType.Item: 
         case ListItemType.AlternatingItem: 
         // Only data rows get an image; header, footer, edit and other rows keep just the base
         // cell.
         case ListItemType.SelectedItem: 
         {
            TStreamImage Image = new TStreamImage();
            Image.DataBinding += new EventHandler(OnDataBindColumn);
            cell.Controls.Add(Image);
         } break;
      }
   }
   #endregion
}

}
