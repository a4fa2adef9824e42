/*
 * Runs the mod's features end to end by building a Host over a temporary save folder and feeding
 * it the same lines a user would type, then reading what was printed. Console output for the whole
 * process goes to one StringWriter, and each Run empties it first, so an assertion sees only the
 * output of its own lines. Calling Start a second time builds a new Host over the same folder, so
 * only what the mod wrote to disk carries over; this is how the restart tests work. Parallel test
 * runs are turned off because the tests share the console and the static Instance objects that
 * every Host replaces.
 */
using System;
using System.IO;
using SDTMWarpLib.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SDTMWarpLib.Tests
{
    /// <summary>
    /// Each test runs a feature through the host program as a user types it.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty temporary
        /// folder and cannot see data saved by another test.
        /// </summary>
        private readonly string saveDir = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter output = new StringWriter();
        private Host host;

        public HostTests()
        {
            // Set here rather than in Start so output printed while the Host is being built is
            // captured too.
            Console.SetOut(output);
        }

        /// <summary>
        /// Must be called before Run; the Host replaces the shared static state, so a second call
        /// here acts as a server restart over the same saveDir.
        /// </summary>
        private void Start(bool payday = false)
        {
            host = new Host(saveDir, payday);
        }

        private string Run(params string[] lines)
        {
            // Only the earlier output is dropped. The grenade test reads output.ToString()
            // directly to see everything printed since the last Run.
            output.GetStringBuilder().Clear();
            foreach (string line in lines)
            {
                host.Run(line);
            }
            return output.ToString();
        }

        [Fact]
        public void ModLoadsThroughTheModManagerAndWritesItsData()
        {
            Start();
            // Holds right after start, before any line is run: the mod is found under the name
            // read from ModInfo.xml, its ApiInstance is the same object as API.Instance, and its
            // data file already exists.
            Assert.Same(ModManager.GetMod("7DTMWarpLib").ApiInstance, API.Instance);
            Assert.True(File.Exists(Path.Combine(saveDir, "World", "ModData", "warplib.xml")));
        }

        [Fact]
        public void ConsoleWarpsAddsListsAndRemoves()
        {
            Start();
            Run("join bob 10 20 30", "cmd bob sethome", "move bob 1 2 3");
            // "Town" is added, and then "town" counts as the same name; the list shows it in lower
            // case.
            Assert.Contains("'Town' added", Run("cmd bob warps add Town"));
            Assert.Contains("'town' already exists.", Run("cmd bob warps add town"));
            string list = Run("cmd bob warps list");
            Assert.Contains("[Warps] Player Home: 10, 20, 30", list);
            Assert.Contains("[Warps] town (1, 2, 3)", list);
            Assert.Contains("'town' Removed.", Run("cmd bob warps remove town"));
            Assert.Contains("'town' Not Found.", Run("cmd bob warps remove town"));
            Assert.DoesNotContain("town", Run("cmd bob warps list"));
            Assert.Contains("Invalid paramater count", Run("cmd bob warps"));
            Assert.Contains("[warps] Usage: warps add <WarpName>", Run("cmd bob warps add"));
            Assert.Contains("[warps] Usage: warps remove <WarpName>", Run("cmd bob warps remove"));
        }

        [Fact]
        public void ConsoleWarpMovesThePlayer()
        {
            Start();
            Run("join bob 10 20 30", "cmd bob warps add town", "move bob 0 0 0");
            Assert.Contains("bob moved to 10, 20, 30", Run("cmd bob warp town"));
            Assert.Contains("[Warp] Warp nowhere not found.", Run("cmd bob warp nowhere"));
        }

        [Fact]
        public void ConsoleHomeIsSetVisitedAndCleared()
        {
            Start();
            // The home is stored as whole blocks: 5.5, 6, 7.9 is floored to 5, 6, 7.
            Run("join bob 5.5 6 7.9", "cmd bob sethome", "move bob 0 0 0");
            Assert.Contains("bob moved to 5, 6, 7", Run("cmd bob gohome"));
            Assert.Contains("Player Home Warp Cleared.", Run("cmd bob clearhome"));
            Assert.Contains("[GoHome] Home Warp  not found.", Run("cmd bob gohome"));
        }

        [Fact]
        public void WarpNamesListsTheStoredServerWarps()
        {
            Start();
            Run("join bob 1 2 3", "cmd bob warps add town", "cmd bob warps add vault");
            // Names come back in the order they were added.
            Assert.Equal(new string[] { "town", "vault" }, API.Instance.WarpNames);
        }

        [Fact]
        public void WarpSetSavesEnabled()
        {
            Start();
            Run("join bob 1 2 3");
            Assert.Contains("[warpset] enabled: true", Run("cmd bob warpset"));
            Assert.Contains("Usage", Run("cmd bob warpset enabled maybe"));
            Run("cmd bob warpset enabled false");
            // The second Host sees enabled false only because the setting was written to the save
            // folder.
            Start();
            Assert.Contains("[warpset] enabled: false", Run("join bob 1 2 3", "cmd bob warpset"));
        }

        [Fact]
        public void ChatWarpsListsHomeAndPermittedWarps()
        {
            Start();
            Run("join bob 1 2 3", "cmd bob sethome", "cmd bob warps add town", "cmd bob warps add vault",
                "grant bob warplib.chatcommands.warps", "grant bob warplib.chatcommands.warp", "grant bob warplib.serverwarps.town");
            // vault was added but no serverwarps permission was granted for it, so only town and
            // the home appear.
            string list = Run("say bob !warps");
            Assert.Contains("Home Warp[-]: 1, 2, 3", list);
            Assert.Contains("town[-]: 1, 2, 3", list);
            Assert.DoesNotContain("vault", list);
        }

        [Fact]
        public void ChatWarpNeedsItsPermissions()
        {
            Start();
            Run("join bob 1 2 3", "cmd bob warps add town", "move bob 0 0 0", "grant bob warplib.chatcommands.warp");
            // Holding the chat command alone is not enough; the per-warp permission
            // warplib.serverwarps.town is also needed.
            Assert.Contains("You do not have permission", Run("say bob !warp town"));
            Run("grant bob warplib.serverwarps.town");
            Assert.Contains("bob moved to 1, 2, 3", Run("say bob !warp town"));
        }

        [Fact]
        public void ChatSetHomeWorksOnceAndGoHomeReturns()
        {
            Start();
            Run("join bob 1 2 3", "grant bob warplib.chatcommands.sethome", "grant bob warplib.chatcommands.gohome");
            Assert.Contains("Home Warp Set", Run("say bob !sethome"));
            // The second !sethome gets the denial text, so after one use the player no longer
            // holds warplib.chatcommands.sethome.
            Assert.Contains("You do not have permission", Run("move bob 4 5 6", "say bob !sethome"));
            Assert.Contains("bob moved to 1, 2, 3", Run("say bob !gohome"));
        }

        [Fact]
        public void ChatClearHomeClearsTheHome()
        {
            Start();
            Run("join bob 1 2 3", "cmd bob sethome", "grant bob warplib.chatcommands.clearhome");
            Assert.Contains("Home Warp Cleared", Run("say bob !clearhome"));
            Assert.False(API.PlayerHasHome(SDTM.PlayerUtils.GetEntityPlayer(host.Client("bob"))));
        }

        [Fact]
        public void PricedWarpsAndHomeTakeTheirPriceFirst()
        {
            Start(true);
            // Adding the warp with 100 gives town a price of 100; the assertions below show that
            // going home costs 120.
            Run("join bob 1 2 3", "cmd bob sethome", "cmd bob warps add town 100", "move bob 0 0 0",
                "grant bob warplib.chatcommands.warps", "grant bob warplib.chatcommands.warp", "grant bob warplib.serverwarps.town",
                "grant bob warplib.chatcommands.gohome");
            Assert.Contains("1, 2, 3(100 Coins)", Run("say bob !warps"));
            string denied = Run("say bob !warp town");
            // The balance starts at 0, so the 100 cannot be taken and the player is not moved.
            Assert.Contains("You cannot afford that.", denied);
            Assert.DoesNotContain("moved", denied);
            // Trace: 270 - 100 for town leaves 170, and 170 - 120 for home leaves 50; a later
            // credit of 120 shows nothing is charged when there is no home.
            SDTMPaydayLib.API.Instance.Credit(host.Client("bob").playerId, 270);
            Assert.Contains("100 Coins taken, 170 left", Run("say bob !warp town"));
            Assert.Contains("120 Coins taken, 50 left", Run("say bob !gohome"));
            SDTMPaydayLib.API.Instance.Credit(host.Client("bob").playerId, 120);
            string noHome = Run("cmd bob clearhome", "say bob !gohome");
            Assert.Contains("Home Warp not Found", noHome);
            Assert.DoesNotContain("taken", noHome);
        }

        [Fact]
        public void BuyingHomewarpGrantsTheChatCommands()
        {
            Start(true);
            Run("join bob 1 2 3");
            // Fails at first because the balance is 0.
            Assert.Contains("Could not buy homewarp", Run("buy bob homewarp"));
            SDTMPaydayLib.API.Instance.Credit(host.Client("bob").playerId, 1000);
            Assert.Contains("Bought homewarp", Run("buy bob homewarp"));
            foreach (string command in new string[] { "sethome", "warps", "gohome" })
            {
                Assert.True(SDTM.API.Permissions.isAllowed(host.Client("bob"), "warplib.chatcommands." + command));
            }
        }

        [Fact]
        public void WarpGrenadeMovesTheThrowerWhereItLanded()
        {
            Start();
            Run("join bob 1 2 3", "drop bob warpgrenade 60 5 60");
            // The drop line ran the main-thread tasks and printed no move, so the move can only
            // have been queued during this sleep. It is still waiting in the queue until "wait 0"
            // runs it.
            System.Threading.Thread.Sleep(6500);
            Assert.DoesNotContain("moved", output.ToString());
            Assert.Contains("bob moved to 60, 5, 60", Run("wait 0"));
        }

        /// <summary>
        /// A pad given a new code leaves its old group, so its old partner is left without one.
        /// </summary>
        [Fact]
        public void PadsMoveThePlayerToAPadWithTheSameCode()
        {
            Start();
            Run("join bob 40 5 40", "block 40 4 40 pad", "block 50 4 50 pad", "put 40 4 40 stone 1", "put 50 4 50 stone 1");
            // Changing pad 50 to wood breaks the pair. Stepping then takes the tpcooldown buff off
            // again even though no move happens.
            string stays = Run("put 50 4 50 wood 1", "step bob");
            Assert.DoesNotContain("moved", stays);
            Assert.Empty(SDTM.PlayerUtils.GetEntityPlayer(host.Client("bob")).Stats.Buffs);
            Assert.Contains("bob moved to 50, 4, 50", Run("put 50 4 50 stone 1", "step bob"));
        }

        [Fact]
        public void WarpDataIsBackAfterARestart()
        {
            Start();
            // "r&d" holds a character that must be escaped in XML, so the save has to round-trip
            // it.
            Run("join bob 1 2 3", "cmd bob sethome", "cmd bob warps add town", "cmd bob warps add r&d", "block 40 4 40 pad", "block 50 4 50 pad",
                "put 40 4 40 stone 1", "put 50 4 50 stone 1");
            Start();
            // Setting the pads again gives them new, empty containers. The step still works, so
            // the pad codes must come back from the saved data and not from the containers.
            Run("join bob 40 5 40", "block 40 4 40 pad", "block 50 4 50 pad");
            Assert.Contains("bob moved to 50, 4, 50", Run("step bob"));
            Assert.Contains("bob moved to 1, 2, 3", Run("cmd bob gohome"));
            Assert.Contains("bob moved to 1, 2, 3", Run("cmd bob warp town"));
            Assert.Contains("bob moved to 1, 2, 3", Run("cmd bob warp r&d"));
        }
    }
}
