using System.Text;
using OfficePlanner.Core;
using Xunit;

// The engineering self-check (StartTests) reads back binary STL; this is the ASCII form.
public class EngineeringGeometryTests
{
    [Fact]
    public void StlReadsAscii()
    {
        StlPoint[] read = StlReader.Read(Encoding.ASCII.GetBytes("solid a\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1.5e0 0\nendloop\nendfacet\nendsolid a\n"));
        Assert.Equal(3, read.Length);
        Assert.Equal(1.5, read[2].Y);
    }
}
