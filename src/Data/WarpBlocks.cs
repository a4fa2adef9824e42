/*
 * Keeps a two-way index between warp block positions and the item stack used as each block's code,
 * so a block can find the other blocks that share its code. address_to_code holds one code per
 * position and code_to_address holds every position per code. AddBlock, RemoveBlock and
 * SetBlockCode change both maps together through the private helpers so they stay in step.
 * GetDestinationBlock reads both maps to pick another block with the requested code. Write and
 * Read turn address_to_code into warpblock XML elements and back, and the reverse map is rebuilt
 * as each entry is set.
 */
using SDTM;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace SDTMWarpLib.Data
{
    public class WarpBlocks
    {
        private String dataFilePath = FileUtils.GetCurrentWorldModSaveDir();

        /// <summary>
        /// One code per block position. Write saves only this map, and Read rebuilds
        /// code_to_address from it.
        /// </summary>
        private Dictionary<Vector3i, ItemStack> address_to_code = new Dictionary<Vector3i, ItemStack>();
        /// <summary>
        /// Reverse index. Each key is stored through Clone() of the first stack added for that
        /// code. A list is kept even after its last position is removed.
        /// </summary>
        private Dictionary<ItemStack, List<Vector3i>> code_to_address = new Dictionary<ItemStack, List<Vector3i>>();

        public WarpBlocks()
        {

        }

        /// <summary>
        /// Registers a block under a clone of ItemStack.Empty, the same value GetBlockCode returns
        /// for unknown positions.
        /// </summary>
        public bool AddBlock(Vector3i blockPos)
        {
            ItemStack emptyCode = ItemStack.Empty.Clone();

            return AddBlock(blockPos, emptyCode);
        }

        public bool AddBlock(Vector3i blockPos, ItemStack code)
        {

            // Clearing any old entry first keeps Dictionary.Add below from throwing on a repeat
            // position, and drops the position from its previous code's list.
            RemoveBlock(blockPos);

            address_to_code.Add(blockPos, code);

            return AddCodeAddress(code, blockPos);

        }

        public bool RemoveBlock(Vector3i blockPos)
        {

            if (address_to_code.ContainsKey(blockPos))
            {

                ItemStack code = address_to_code[blockPos];

                address_to_code.Remove(blockPos);

                // The reverse list is looked up with the stack stored for this position rather
                // than one supplied by a caller.
                return RemoveCodeAddress(code, blockPos);

            }

            // An unknown position counts as success, which lets AddBlock call this without
            // checking first.
            return true;
        }

        private bool AddCodeAddress(ItemStack code, Vector3i pos)
        {

            if (code_to_address.ContainsKey(code))
            {
                List<Vector3i> addresses = code_to_address[code];
                // Prevents the same position from being listed twice under one code.
                if (!addresses.Contains(pos))
                {
                    addresses.Add(pos);
                }
                code_to_address[code] = addresses;
            }
            else
            {
                List<Vector3i> addresses = new List<Vector3i>();
                addresses.Add(pos);
                code_to_address.Add(code.Clone(), addresses);
            }

            return true;
        }

        private bool RemoveCodeAddress(ItemStack code, Vector3i pos)
        {

            if (code_to_address.ContainsKey(code))
            {
                List<Vector3i> addresses = code_to_address[code];

                if (addresses.Contains(pos))
                {
                    addresses.Remove(pos);
                }

                code_to_address[code] = addresses;

            }

            // Returns true even when the code or position was not indexed.
            return true;
        }

        public bool SetBlockCode(Vector3i blockPos, ItemStack code)
        {

            if (address_to_code.ContainsKey(blockPos))
            {
                RemoveBlock(blockPos);
            }

            return AddBlock(blockPos, code);
        }

        /**
         * Pick random destination from list!
         */
        public Vector3i GetDestinationBlock(Vector3i origin, ItemStack code)
        {

            // Callers get Vector3i.zero when origin is not a registered warp block.
            Vector3i outv = Vector3i.zero;

            // Only the origin's registration is checked; the code argument need not match the
            // origin's own code.
            if (address_to_code.ContainsKey(origin))
            {

                List<Vector3i> possibleDestinations;
                code_to_address.TryGetValue(code, out possibleDestinations);
                List<Vector3i> actualDestinations = new List<Vector3i>();

                if (possibleDestinations != null)
                {
                    if (possibleDestinations.Count > 0)
                    {
                        foreach (Vector3i pD in possibleDestinations)
                        {
                            // Excludes the origin itself, so the block asking for a destination is
                            // never returned.
                            if (!pD.Equals(origin))
                            {
                                actualDestinations.Add(pD);
                            }
                        }
                    }
                }

                // A single candidate is taken directly; with several, vp_Utility.RandomObject
                // chooses one of them.
                if (actualDestinations.Count == 1)
                {
                    outv = actualDestinations[0];
                }
                else
                {
                    outv = vp_Utility.RandomObject <Vector3i>(actualDestinations);
                }
            }

            return outv;
        }

        public ItemStack GetBlockCode(Vector3i blockPos)
        {

            if (address_to_code.ContainsKey(blockPos))
            {
                return address_to_code[blockPos];
            }

            // Unknown positions get a fresh empty stack rather than null.
            return ItemStack.Empty.Clone();
        }

        public bool Write(StreamWriter sw)
        {

            sw.WriteLine("\t<WarpBlocks>");

            foreach (KeyValuePair<Vector3i, ItemStack> block in address_to_code)
            {

                Vector3i blockPos = block.Key;
                ItemStack blockDestinationCode = block.Value;

                // The code is saved as the item's numeric type plus the stack count. Read turns
                // type 0 back into ItemValue.None and resolves any other number through the item
                // name.
                sw.WriteLine("\t\t<warpblock x=\"" + blockPos.x + "\" y=\"" + blockPos.y + "\" z=\"" + blockPos.z + "\" code_item=\"" + blockDestinationCode.itemValue.type.ToString() + "\" code_count=\"" + blockDestinationCode.count + "\"/>");
            }

            sw.WriteLine("\t</WarpBlocks>");

            return true;
        }

        public bool Read(System.Xml.XmlNode warpBlocksNode)
        {
            // Each child must carry all five attributes. The values are parsed in the order x, y,
            // z, code_item, code_count, and the first one that fails Int32 parsing is logged and
            // the element is skipped.
            foreach (XmlNode child in warpBlocksNode.ChildNodes)
            {
                String x = child.Attributes.GetNamedItem("x").Value;
                String y = child.Attributes.GetNamedItem("y").Value;
                String z = child.Attributes.GetNamedItem("z").Value;

                String code_item = child.Attributes.GetNamedItem("code_item").Value;
                String code_count = child.Attributes.GetNamedItem("code_count").Value;

                int intX;
                int intY;
                int intZ;

                if (Int32.TryParse(x, out intX))
                {
                    if (Int32.TryParse(y, out intY))
                    {
                        if (Int32.TryParse(z, out intZ))
                        {

                            Vector3i pos = new Vector3i(intX, intY, intZ);

                            int intCodeItem;
                            int intCodeCount;

                            if (Int32.TryParse(code_item, out intCodeItem))
                            {
                                if (Int32.TryParse(code_count, out intCodeCount))
                                {
                                    ItemValue item = ItemValue.None;

                                    if (intCodeItem != 0)
                                    {
                                        item = ItemUtils.Instance.GetItemValue(ItemUtils.GetItemName(intCodeItem));
                                    }

                                    ItemStack destinationCode = new ItemStack(item, intCodeCount);

                                    // SetBlockCode replaces any existing entry, so a later element
                                    // for the same position overrides an earlier one.
                                    SetBlockCode(pos, destinationCode);
                                }
                                else
                                {
                                    Log.Out("[WarpLib] Invalid Code Count Value: " + code_count);
                                }
                            }
                            else
                            {
                                Log.Out("[WarpLib] Invalid Code Item Value: " + code_item);
                            }
                        }
                        else
                        {
                            Log.Out("[WarpLib] Warp Block Invalid Z Value: " + z);
                        }
                    }
                    else
                    {
                        Log.Out("[WarpLib] Warp Block Invalid Y Value: " + y);
                    }
                }
                else
                {
                    Log.Out("[WarpLib] Warp Block Invalid X Value: " + x);
                }
            }

            return true;
        }
    }
}
