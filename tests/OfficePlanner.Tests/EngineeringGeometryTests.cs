using System;
using System.Linq;
using System.Text;
using OfficePlanner;
using OfficePlanner.Core;
using UnityEngine;
using Xunit;
using static OfficePlanner.EngineeringTests;

public class EngineeringGeometryTests
{
    readonly EngineeringGeometry hollow = Geometry(Hollow()); // edge 4 around a cavity of edge 2

    [Fact]
    public void RequireClosedRefusesAnOpenMesh()
    {
        hollow.RequireClosed();
        Assert.Throws<InvalidOperationException>(() => Geometry(Hollow().Skip(3).ToArray()).RequireClosed());
    }

    [Fact]
    public void SplitGivesTwoClosedHalvesCappedAroundTheCavity()
    {
        Vector3[][] halves = hollow.Split(new Vector3(0.5f, 0, 0), Vector3.right);
        Geometry(halves[0]).RequireClosed();
        Geometry(halves[1]).RequireClosed();
        Assert.Equal(34, Volume(halves[0]), 3);
        Assert.Equal(22, Volume(halves[1]), 3);
    }

    [Fact]
    public void SegmentsAreTheStretchesInsideWithinTheLength()
    {
        var segments = hollow.Segments(new Vector3(-3, 0, 0), Vector3.right, 4.5f); // through the face diagonals
        Assert.Equal(new[] { 1, 2, 4, 4.5 }, segments.SelectMany(s => new[] { Math.Round(s.x, 4), Math.Round(s.y, 4) }));
    }

    [Fact]
    public void ThicknessIsTheWallInwardOrNaN()
    {
        Assert.Equal(1, hollow.Thickness(new Vector3(2, 0.3f, 0.2f), Vector3.right), 4);
        Assert.True(float.IsNaN(hollow.Thickness(new Vector3(3, 0, 0), -Vector3.right)));
    }

    [Fact]
    public void StlReadsBackBinaryAndAscii()
    {
        Vector3[] soup = Hollow();
        StlPoint[] read = StlReader.Read(EngineeringGeometry.Stl(soup));
        Assert.Equal(soup.Select(v => new[] { v.x, v.y, v.z }), read.Select(p => new[] { (float)p.X, (float)p.Y, (float)p.Z }));
        read = StlReader.Read(Encoding.ASCII.GetBytes("solid a\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1.5e0 0\nendloop\nendfacet\nendsolid a\n"));
        Assert.Equal(1.5, read[2].Y);
    }
}
