// Stand-in for the game server's own types that the mod uses, and for UnityEngine.Vector3.
// It is not the game: a plain world of blocks, containers, players and items that lets the
// mod's code run. The host program in example/ fills and drives it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Vector3 also has arithmetic and equality operators and static members such as zero;
    /// this stub keeps only the three fields and the constructor.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}

public struct Vector3i
{
    public static readonly Vector3i zero = new Vector3i(0, 0, 0);
    public int x;
    public int y;
    public int z;

    public Vector3i(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3i(float x, float y, float z) : this((int)Math.Floor(x), (int)Math.Floor(y), (int)Math.Floor(z))
    {
    }

    public static bool operator ==(Vector3i a, Vector3i b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(Vector3i a, Vector3i b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector3i && this == (Vector3i)obj;
    }

    public override int GetHashCode()
    {
        return (x * 397 ^ y) * 397 ^ z;
    }
}

public static class Log
{
    public static void Out(string line)
    {
        Console.WriteLine("INF " + line);
    }

    public static void Error(string line)
    {
        Console.WriteLine("ERR " + line);
    }
}

public abstract class ModApiAbstract
{
}

public class Mod
{
    public string Name;
    public ModApiAbstract ApiInstance;
}

public static class ModManager
{
    /// <summary>
    /// The loaded mods by name; the host adds them.
    /// </summary>
    public static readonly Dictionary<string, Mod> Mods = new Dictionary<string, Mod>();

    public static Mod GetMod(string name)
    {
        Mod mod;
        Mods.TryGetValue(name, out mod);
        return mod;
    }

    public static bool ModLoaded(string name)
    {
        return Mods.ContainsKey(name);
    }
}

public class ItemValue
{
    /// <summary>
    /// The game's item names by type, filled by the host; type 0 is no item.
    /// </summary>
    public static string[] Names = new string[] { "" };
    public static readonly ItemValue None = new ItemValue(0);
    public int type;

    public ItemValue(int type)
    {
        this.type = type;
    }
}

public class ItemStack
{
    public static readonly ItemStack Empty = new ItemStack(ItemValue.None, 0);
    public ItemValue itemValue;
    public int count;

    public ItemStack(ItemValue itemValue, int count)
    {
        this.itemValue = itemValue;
        this.count = count;
    }

    public ItemStack Clone()
    {
        return new ItemStack(itemValue, count);
    }

    public override string ToString()
    {
        return count + " x " + SDTM.ItemUtils.GetItemName(itemValue.type);
    }

    public override bool Equals(object obj)
    {
        ItemStack other = obj as ItemStack;
        return other != null && other.itemValue.type == itemValue.type && other.count == count;
    }

    public override int GetHashCode()
    {
        return itemValue.type * 397 ^ count;
    }
}

public class Block
{
    /// <summary>
    /// The game's blocks by type, filled by the host; type 0 is air.
    /// </summary>
    public static Block[] list = new Block[0];
    public string Name;
    public bool HasContainer;
    public string[] BuffsWhenWalkedOn;
}

public struct BlockValue
{
    public static readonly BlockValue Air = new BlockValue(0);
    public int type;

    public BlockValue(int type)
    {
        this.type = type;
    }
}

public class GameManager
{
    public static GameManager Instance = new GameManager();
    public World World = new World();
}

/// <summary>
/// Work that other threads hand to the game's main thread; the host runs it after each line.
/// </summary>
public static class ThreadManager
{
    public delegate void MainThreadTaskFunctionDelegate(object _parameter);

    private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> tasks = new System.Collections.Concurrent.ConcurrentQueue<Action>();

    public static void AddSingleTaskMainThread(string _name, MainThreadTaskFunctionDelegate _func, object _parameter = null)
    {
        tasks.Enqueue(() => _func(_parameter));
    }

    public static void RunMainThreadTasks()
    {
        Action task;
        while (tasks.TryDequeue(out task))
        {
            task();
        }
    }
}

public class World
{
    private Dictionary<Vector3i, BlockValue> blocks = new Dictionary<Vector3i, BlockValue>();
    public Dictionary<Vector3i, TileEntityLootContainer> Containers = new Dictionary<Vector3i, TileEntityLootContainer>();
    public Dictionary<int, EntityPlayer> Players = new Dictionary<int, EntityPlayer>();
    public List<ClientInfo> Clients = new List<ClientInfo>();

    public BlockValue GetBlock(Vector3i pos)
    {
        BlockValue bv;
        return blocks.TryGetValue(pos, out bv) ? bv : BlockValue.Air;
    }

    /// <summary>
    /// A block with a container gets a new, empty one.
    /// </summary>
    public void SetBlock(Vector3i pos, BlockValue bv)
    {
        blocks[pos] = bv;
        Containers.Remove(pos);
        if (Block.list[bv.type].HasContainer)
        {
            Containers[pos] = new TileEntityLootContainer(pos);
        }
    }
}

public class TileEntityLootContainer
{
    public ItemStack[] items = new ItemStack[] { ItemStack.Empty.Clone() };
    private Vector3i pos;

    public TileEntityLootContainer(Vector3i pos)
    {
        this.pos = pos;
    }

    public Vector3i ToWorldPos()
    {
        return pos;
    }
}

public class Entity
{
    public int entityId;
    public Vector3 position;

    public Vector3 GetPosition()
    {
        return position;
    }

    public Vector3i GetBlockPosition()
    {
        return new Vector3i(position.x, position.y, position.z);
    }
}

public class EntityPlayer : Entity
{
    public EntityStats Stats = new EntityStats();
}

public class EntityStats
{
    public List<Buff> Buffs = new List<Buff>();

    public void RemoveBuff(int netId)
    {
        Buffs.RemoveAll(b => b.NetId == netId);
    }
}

public class EntityItem : Entity
{
    public ItemStack itemStack;
    public bool markedForUnload;

    public void MarkToUnload()
    {
        markedForUnload = true;
    }
}

public class Buff
{
    public string Name;
    public int NetId;
}

public class ClientInfo
{
    public string playerId;
    public int entityId;
    public string playerName;
}

public class CommandSenderInfo
{
    public ClientInfo RemoteClientInfo;
}

public abstract class ConsoleCmdAbstract
{
    public abstract string GetDescription();

    public abstract string[] GetCommands();

    public abstract string GetHelp();

    public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);
}

public class SdtdConsole
{
    public static readonly SdtdConsole Instance = new SdtdConsole();

    public void Output(string line)
    {
        Console.WriteLine(line);
    }
}

public static class vp_Utility
{
    private static readonly System.Random random = new System.Random();

    /// <summary>
    /// A random element, or default(T) for an empty list.
    /// </summary>
    public static T RandomObject<T>(List<T> list)
    {
        return list.Count == 0 ? default(T) : list[random.Next(list.Count)];
    }
}
