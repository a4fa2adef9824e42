using System.IO;
using SDTMWarpLib.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SDTMWarpLib.Tests
{
    public class DataTests
    {
        [Fact]
        public void WarpsAreReadBackFromTheSaveFolder()
        {
            SDTM.FileUtils.SaveDir = Directory.CreateTempSubdirectory().FullName;
            ItemValue.Names = new string[] { "", "stone" };
            Warps warps = new Warps();
            warps.SetPlayerHome("76561198000000001", new Vector3i(1, 2, 3));
            warps.SetServerWarp("town", new Vector3i(-4, 5, 6));
            warps.warpBlocks.SetBlockCode(new Vector3i(7, 8, 9), new ItemStack(new ItemValue(1), 2));
            warps.Write();

            Warps read = new Warps();
            Assert.True(read.Read(null));
            Assert.Equal(new Vector3i(1, 2, 3), read.GetPlayerHome("76561198000000001"));
            Assert.Equal(new Vector3i(-4, 5, 6), read.GetServerWarp("town"));
            Assert.Equal(new ItemStack(new ItemValue(1), 2), read.warpBlocks.GetBlockCode(new Vector3i(7, 8, 9)));
        }
    }
}
