/*
 * Checks TStreamImage.ReadFromStream: without a page or container it throws a fixed message, while
 * an image added to a Container writes the stream's bytes to the temp folder as its ID plus .img,
 * sets ImageUrl to that path and reports StreamAssigned.
 */
using System;
using System.ComponentModel;
using System.IO;
using StreamImage;
using Xunit;

public class StreamImageTests
{
  [Fact]
  public void ReadFromStreamOutsideAPageThrows()
  {
    Exception Error = Assert.Throws<Exception>(() => new TStreamImage().ReadFromStream(new MemoryStream(new byte[] { 1 })));
    Assert.Equal("TStreamImage.ReadFromStream: self.Page not initialized !", Error.Message);
  }

  [Fact]
  public void ReadFromStreamAtDesignTimeWritesATempFile()
  {
    TStreamImage Image = new TStreamImage();
    // A unique ID keeps the temp file name from clashing with other runs.
    Image.ID = "Image" + Guid.NewGuid().ToString("N");
    new Container().Add(Image);
    byte[] Bytes = { 71, 73, 70 };
    Image.ReadFromStream(new MemoryStream(Bytes));
    string FName = Path.GetTempPath() + Image.ID + ".img";
    Assert.Equal(FName, Image.ImageUrl);
    Assert.Equal(Bytes, File.ReadAllBytes(FName));
    Assert.True(Image.StreamAssigned);
    File.Delete(FName);
  }
}
