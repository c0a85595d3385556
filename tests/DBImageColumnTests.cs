using System;
using System.Web.UI.WebControls;
using DBImageColumn;
using Xunit;

public class DBImageColumnTests
{
  [Fact]
  public void BindingARowWithoutTheFieldThrows()
  {
    TDBImageColumn Column = new TDBImageColumn();
    Column.DataField = "Picture";
    DataGrid Grid = new DataGrid();
    Grid.AutoGenerateColumns = false;
    Grid.Columns.Add(Column);
    Grid.DataSource = new[] { new { Name = "a.png" } };
    Exception Error = Assert.Throws<Exception>(() => Grid.DataBind());
    Assert.Equal("TDBImageColumn error: Field Picture not found !", Error.Message);
  }
}
