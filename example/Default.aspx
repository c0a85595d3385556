<%@ Page Language="C#" %>
<%@ Register TagPrefix="si" Namespace="StreamImage" Assembly="PStreamImage" %>
<%@ Register TagPrefix="dbi" Namespace="DBImageColumn" Assembly="PdbImageColumn" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
  void Page_Load(object Sender, EventArgs e)
  {
    string[] Files = Directory.GetFiles(Server.MapPath("images"));
    Array.Sort(Files, StringComparer.Ordinal);
    DataTable Pictures = new DataTable();
    Pictures.Columns.Add("Name", typeof(string));
    Pictures.Columns.Add("Picture", typeof(byte[]));
    foreach (string FName in Files)
      Pictures.Rows.Add(Path.GetFileName(FName), File.ReadAllBytes(FName));
    Grid.DataSource = Pictures;
    Grid.DataBind();
    FirstPicture.ReadFromStream(new MemoryStream((byte[])Pictures.Rows[0]["Picture"]));
  }
</script>
<html>
<body>
  <asp:DataGrid id="Grid" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:BoundColumn DataField="Name" HeaderText="File" />
      <dbi:TDBImageColumn DataField="Picture" HeaderText="Picture" />
    </Columns>
  </asp:DataGrid>
  <si:TStreamImage id="FirstPicture" runat="server" />
</body>
</html>
