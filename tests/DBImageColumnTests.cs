/*
 * Binds a DataGrid whose only column is a TDBImageColumn reading the field Picture, and checks two
 * row cases: rows without that field make binding throw a fixed message, and a DBNull picture
 * leaves the cell's TStreamImage without a stream and with an empty ImageUrl.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using DBImageColumn;
using StreamImage;
using Xunit;

public class DBImageColumnTests
{
  private static DataGrid BindGrid(object DataSource)
  {
    TDBImageColumn Column = new TDBImageColumn();
    Column.DataField = "Picture";
    DataGrid Grid = new DataGrid();
    // With automatic columns off, the image column is the grid's only column, so each row's
    // Cells[0] is the image cell read by the second test.
    Grid.AutoGenerateColumns = false;
    Grid.Columns.Add(Column);
    Grid.DataSource = DataSource;
    Grid.DataBind();
    return Grid;
  }

  [Fact]
  public void BindingARowWithoutTheFieldThrows()
  {
    Exception Error = Assert.Throws<Exception>(() => BindGrid(new[] { new { Name = "a.png" } }));
    Assert.Equal("TDBImageColumn error: Field Picture not found !", Error.Message);
  }

  [Fact]
  public void BindingARowWithANullPictureLeavesTheImageEmpty()
  {
    DataTable Table = new DataTable();
    Table.Columns.Add("Picture", typeof(byte[]));
    // One row holding DBNull, so the binding has a Picture field but no bytes.
    Table.Rows.Add(DBNull.Value);
    TStreamImage Image = (TStreamImage)BindGrid(Table).Items[0].Cells[0].Controls[0];
    Assert.False(Image.StreamAssigned);
    Assert.Equal("", Image.ImageUrl);
  }
}
