// The host program: it does the game server's part for the mod over the stand-ins in stubs/.
// It loads the mod as the server would, then runs one typed line at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using UnityEngine;

namespace SDTMWarpLib.Example
{
    /// <summary>
    /// Builds the world and loads the mod once, then turns each typed line into the world change or
    /// event it names. After each line that does not throw, it runs the queued main-thread tasks.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Filled once, by reflection in the constructor; cmd and help search it in order.
        /// </summary>
        private List<ConsoleCmdAbstract> commands = new List<ConsoleCmdAbstract>();
        /// <summary>
        /// Each step line takes the next value, so buff NetIds never repeat within one Host.
        /// </summary>
        private int nextBuffId = 1;

        public static void Main(string[] args)
        {
            // The first argument that is not --payday is the save folder, or "save" when there is
            // none. For example, "--payday data" gives folder "data" with payday on.
            Host host = new Host(args.FirstOrDefault(a => a != "--payday") ?? "save", args.Contains("--payday"));
            string line;
            // Ends at end of input, when ReadLine returns null.
            while ((line = Console.ReadLine()) != null)
            {
                host.Run(line);
            }
        }

        /// <summary>
        /// Starts from clean stand-in state, fills the game's data, loads the mod under the Name in
        /// its ModInfo.xml, creates its console commands and raises game start.
        /// </summary>
        public Host(string saveDir, bool payday)
        {
            // Set before anything of the mod runs, because its data file is written under this
            // folder during start.
            SDTM.FileUtils.SaveDir = saveDir;
            // These new singletons and the emptied mod table mean a second Host in the same
            // process starts with no players, permissions, chat handlers, events, balances or
            // products left from the first.
            GameManager.Instance = new GameManager();
            SDTM.API.Instance = new SDTM.API();
            SDTMPaydayLib.API.Instance = new SDTMPaydayLib.API();
            ModManager.Mods.Clear();
            // An item's type is its index here: warpgrenade is 1, stone 2 and wood 3.
            ItemValue.Names = new string[] { "", "warpgrenade", "stone", "wood" };
            // Block types are indices too: the block line maps "pad" to 2. A pad gets a container
            // from SetBlock and lists tprequesttrigger as its walked-on buff.
            Block.list = new Block[]
            {
                new Block { Name = "air" },
                new Block { Name = "stone" },
                new Block { Name = "pad", HasContainer = true, BuffsWhenWalkedOn = new string[] { "tprequesttrigger" } }
            };

            XmlDocument modInfo = new XmlDocument();
            modInfo.Load(Path.Combine(Path.GetDirectoryName(typeof(API).Assembly.Location), "ModInfo.xml"));
            // The XPath takes the value attribute of the Name element in ModInfo.xml. A missing
            // file makes Load throw, and no Host is made.
            Mod mod = new Mod { Name = modInfo.SelectSingleNode("//ModInfo/Name/@value").Value };
            ModManager.Mods[mod.Name] = mod;
            // This adds only an entry under that name, so that ModLoaded reports it; no code is
            // loaded for it.
            if (payday)
            {
                ModManager.Mods["7DTMPaydayLib"] = new Mod { Name = "7DTMPaydayLib" };
            }
            // Created only after both entries are in ModManager.Mods, so code run by this
            // constructor already finds them.
            mod.ApiInstance = new API();
            // Makes one instance of each concrete ConsoleCmdAbstract subclass in the mod's
            // assembly, using its parameterless constructor.
            foreach (Type type in typeof(API).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(ConsoleCmdAbstract)) && !type.IsAbstract)
                {
                    commands.Add((ConsoleCmdAbstract)Activator.CreateInstance(type));
                }
            }
            // Raised last, once the commands exist. Unlike the other events it is invoked without
            // ?., so a handler must be attached by now or the constructor throws.
            SDTM.API.Events.OnGameStartDone();
        }

        public void Run(string line)
        {
            // Runs of spaces count as one: "  join  bob" gives ["join", "bob"]. A blank line does
            // nothing.
            string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // A missing word, a number that does not parse or an unknown player or item lands in
            // the catch. It prints "ERR", and the host goes on with the next line.
            try
            {
                switch (words[0])
                {
                    case "join":
                        Join(words[1], Position(words, 2));
                        break;
                    case "move":
                        // Sets the position directly; no event is raised and nothing is printed.
                        Player(words[1]).position = Position(words, 2);
                        break;
                    case "cmd":
                        // Format "cmd <player> <command> <args...>". For "cmd bob warps add Town"
                        // the command is warps, and it gets ["add", "Town"] with bob's client as
                        // sender.
                        ConsoleCmdAbstract command = commands.Find(c => c.GetCommands().Contains(words[2]));
                        if (command == null)
                        {
                            Console.WriteLine("Unknown command: " + words[2]);
                            break;
                        }
                        command.Execute(words.Skip(3).ToList(), new CommandSenderInfo { RemoteClientInfo = Client(words[1]) });
                        break;
                    // "help" alone lists every command with its description. "help <name>" prints
                    // the full help of the commands that answer to that name.
                    case "help":
                        foreach (ConsoleCmdAbstract c in commands)
                        {
                            if (words.Length == 1)
                            {
                                Console.WriteLine(string.Join(", ", c.GetCommands()) + " - " + c.GetDescription());
                            }
                            else if (c.GetCommands().Contains(words[1]))
                            {
                                Console.WriteLine(c.GetHelp());
                            }
                        }
                        break;
                    case "say":
                        // The words after the player are joined again with single spaces. Text
                        // that no chat command takes is echoed as an ordinary chat line.
                        string text = string.Join(" ", words.Skip(2));
                        if (!SDTM.API.Instance.HandleChat(Client(words[1]), text))
                        {
                            Console.WriteLine("[chat] " + words[1] + ": " + text);
                        }
                        break;
                    case "grant":
                        // Sets the player's own permission, which overrides any group setting.
                        SDTM.API.Permissions.SetUserPermission(Client(words[1]).playerId, words[2], true);
                        break;
                    case "buy":
                        bool bought = SDTMPaydayLib.API.Instance.Buy(Client(words[1]), words[2]);
                        Console.WriteLine((bought ? "Bought " : "Could not buy ") + words[2]);
                        break;
                    case "block":
                        // Format "block x y z <name>"; the type is the block's index in
                        // Block.list.
                        int type = Array.FindIndex(Block.list, b => b.Name == words[4]);
                        if (type < 0)
                        {
                            Console.WriteLine("Unknown block: " + words[4]);
                            break;
                        }
                        GameManager.Instance.World.SetBlock(BlockPosition(words), new BlockValue(type));
                        break;
                    case "put":
                        TileEntityLootContainer container;
                        // Only works where a block with a container has been placed. It replaces
                        // slot 0 and passes the old and new stacks to the item-changed event.
                        if (!GameManager.Instance.World.Containers.TryGetValue(BlockPosition(words), out container))
                        {
                            Console.WriteLine("No container there");
                            break;
                        }
                        ItemStack oldItem = container.items[0];
                        container.items[0] = new ItemStack(Item(words[4]), int.Parse(words[5]));
                        SDTM.API.Events.OnLootContainerItemChanged?.Invoke(container, 0, oldItem, container.items[0]);
                        break;
                    case "step":
                        EntityPlayer player = Player(words[1]);
                        // Acts as if the player stepped on something: it adds a tpcooldown buff
                        // with a fresh NetId and raises buff-added.
                        Buff buff = new Buff { Name = "tpcooldown", NetId = nextBuffId++ };
                        player.Stats.Buffs.Add(buff);
                        SDTM.API.Events.OnPlayerBuffAdded?.Invoke(player, buff);
                        break;
                    case "drop":
                        // Format "drop <player> <item> x y z"; the dropped stack is always a
                        // single item.
                        EntityItem item = new EntityItem { itemStack = new ItemStack(Item(words[2]), 1), position = Position(words, 3) };
                        SDTM.API.Events.OnPlayerDroppedItem?.Invoke(Player(words[1]), item);
                        break;
                    case "wait":
                        // Takes seconds with a fraction, so 0.5 sleeps 500 ms. "wait 0" only lets
                        // the task run below happen.
                        Thread.Sleep((int)(double.Parse(words[1]) * 1000));
                        break;
                    default:
                        Console.WriteLine("Unknown line: " + line);
                        break;
                }
                // Tasks queued from any thread run only here, on the thread calling Run. A task
                // queued during a sleep therefore shows up only with the next line.
                ThreadManager.RunMainThreadTasks();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERR " + line + ": " + e.Message);
            }
        }

        /// <summary>
        /// A name keeps its Steam id and entity id across restarts.
        /// </summary>
        private void Join(string name, Vector3 position)
        {
            int id = 171;
            foreach (char c in name)
            {
                // The same name always gives the same id, so a rejoin after a restart finds the
                // same saved data. The mask keeps the id between 0 and 134217727, and "D9" pads it
                // to nine digits. Example: "a" gives 171 * 31 + 97 = 5398, so the playerId is
                // 76561198000005398.
                id = (id * 31 + c) & 0x7FFFFFF;
            }
            // Joining the same name again adds a second ClientInfo, while Client keeps finding the
            // first. The player entry is simply replaced.
            GameManager.Instance.World.Clients.Add(new ClientInfo { playerId = "76561198" + id.ToString("D9"), entityId = id, playerName = name });
            GameManager.Instance.World.Players[id] = new EntityPlayer { entityId = id, position = position };
        }

        public ClientInfo Client(string name)
        {
            // Returns the first client with that name; the exception ends the line in Run's catch.
            return GameManager.Instance.World.Clients.Find(c => c.playerName == name) ?? throw new ArgumentException("Unknown player " + name);
        }

        private EntityPlayer Player(string name)
        {
            return SDTM.PlayerUtils.GetEntityPlayer(Client(name));
        }

        private static ItemValue Item(string name)
        {
            // A name not in ItemValue.Names throws, so put and drop fail with "ERR".
            return SDTM.ItemUtils.Instance.GetItemValue(name) ?? throw new ArgumentException("Unknown item " + name);
        }

        private static Vector3 Position(string[] words, int first)
        {
            return new Vector3(float.Parse(words[first]), float.Parse(words[first + 1]), float.Parse(words[first + 2]));
        }

        private static Vector3i BlockPosition(string[] words)
        {
            Vector3 pos = Position(words, 1);
            // Floors each part through the float constructor: 5.5 becomes 5 and -0.5 becomes -1.
            return new Vector3i(pos.x, pos.y, pos.z);
        }
    }
}
