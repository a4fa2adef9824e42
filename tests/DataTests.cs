/*
 * Checks that Warps.Read still answers true when one name appears twice and one coordinate is not
 * a number. The first "town" is kept, and looking up "bad" gives Vector3i.zero.
 */
using System.Xml;
using SDTMWarpLib.Data;
using Xunit;

namespace SDTMWarpLib.Tests
{
    public class DataTests
    {
        [Fact]
        public void ReadSkipsBadNumbersAndKeepsTheFirstOfTwoNames()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Warps><ServerWarps>"
                + "<warp name=\"town\" x=\"1\" y=\"2\" z=\"3\"/><warp name=\"town\" x=\"4\" y=\"5\" z=\"6\"/>"
                + "<warp name=\"bad\" x=\"1\" y=\"two\" z=\"3\"/></ServerWarps></Warps>");
            Warps warps = new Warps();
            Assert.True(warps.Read(doc.DocumentElement));
            Assert.Equal(new Vector3i(1, 2, 3), warps.GetServerWarp("town"));
            Assert.Equal(Vector3i.zero, warps.GetServerWarp("bad"));
        }
    }
}
