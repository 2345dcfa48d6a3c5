/*
 * Reads and writes one map object record in the ROM byte array shared through Model.ROM.
 * Disassemble decodes the record at an offset into fields and moves the offset past it. Assemble
 * writes the fields back in the same layout and moves the offset the same way, so a run of records
 * can be walked or rebuilt in order. A record is either a monster, with a level and up to three
 * position slots, or a plain NPC with one slot and an optional sprite byte.
 */
using System;

namespace MAPJESTER {
    [Serializable()]
    public class NPC {

        #region NPC Properties
        public int Index;
        public bool Hilite;
        private int memoryAddress;
        private byte memoryMax;
        private byte memoryMin;
        private byte npcPack;
        private bool monster;
        private bool useSprite;
        private bool eventsOn;
        private ushort script;
        private byte level;
        private byte sprite;

        /// <summary>
        /// These hold values for up to three positions. Only monster records use slots 1 and 2; a
        /// plain NPC uses slot 0 alone.
        /// </summary>
        byte[] x = new byte[3];
        byte[] y = new byte[3];
        byte[] f = new byte[3];
        byte[] palette = new byte[3];
        bool[] active = new bool[3];

        private byte[] rom {
            get { return Model.ROM; }
            set { Model.ROM = value; }
        }
        public int MemoryAddress {
            get { return memoryAddress; }
            set { memoryAddress = value; }
        }
        public byte MemoryMax {
            get { return memoryMax; }
            set { memoryMax = value; }
        }
        public byte MemoryMin {
            get { return memoryMin; }
            set { memoryMin = value; }
        }
        public byte NPCPack {
            get { return npcPack; }
            set { npcPack = value; }
        }
        public bool Monster {
            get { return monster; }
            set { monster = value; }
        }
        public bool UseSprite {
            get { return useSprite; }
            set { useSprite = value; }
        }
        public bool EventsOn {
            get { return eventsOn; }
            set { eventsOn = value; }
        }
        public ushort Script {
            get { return script; }
            set { script = value; }
        }
        public byte Level {
            get { return level; }
            set { level = value; }
        }
        public byte Sprite {
            get { return sprite; }
            set { sprite = value; }
        }
        public byte[] X {
            get { return x; }
            set { x = value; }
        }
        public byte[] Y {
            get { return y; }
            set { y = value; }
        }
        public byte[] F {
            get { return f; }
            set { f = value; }
        }
        public byte[] Palette {
            get { return palette; }
            set { palette = value; }
        }
        public bool[] Active {
            get { return active; }
            set { active = value; }
        }
        #endregion

        #region IO
        public void Disassemble(ref int offset) {
            // Only the low byte of the address is stored, so a stored 0x12 reads as 0x7E0012.
            memoryAddress = rom[offset++] + 0x7E0000;
            // One byte packs both values, with MemoryMax in the low nibble and MemoryMin in the
            // high nibble, so 0x31 gives max 1 and min 3.
            memoryMax = (byte)(rom[offset] & 0x0F);
            memoryMin = (byte)(rom[offset++] >> 4);
            npcPack = rom[offset++];
            // In the flag byte, a low nibble of all ones marks a monster, bit 5 says a sprite byte
            // follows, and bit 7 turns events on.
            monster = ((rom[offset] & 0x0F) == 0x0F);
            useSprite = ((rom[offset] & 0x20) == 0x20);
            eventsOn = ((rom[offset++] & 0x80) == 0x80);
            script = Bits.GetShort(rom, offset);
            offset += 2;

            int i;
            if (monster) {
                level = rom[offset++];
                for (i = 0; i < 3; i++) {
                    // A 0xFF where a slot would start ends the list early and is consumed. After
                    // three slots no terminator is read, so a full monster record carries none.
                    if (rom[offset] == 0xFF) {
                        offset++;
                        return;
                    }

                    active[i] = true;
                    // Each slot is two bytes. The first holds F in its top 2 bits and X in its low
                    // 6; the second holds Y in its low 6 and Palette in its top 2. For example,
                    // 0xC5 gives F 3 and X 5.
                    f[i] = (byte)(rom[offset] >> 6);
                    x[i] = (byte)(rom[offset++] & 0x3F);
                    y[i] = (byte)(rom[offset] & 0x3F);
                    palette[i] = (byte)(rom[offset++] >> 6);
                }
            } else {
                active[0] = true;
                f[0] = (byte)(rom[offset] >> 6);
                x[0] = (byte)(rom[offset++] & 0x3F);
                y[0] = (byte)(rom[offset] & 0x3F);
                palette[0] = (byte)(rom[offset++] >> 6);

                // A sprite byte follows only when flag bit 5 is set, so a plain NPC record is 8 or
                // 9 bytes long.
                if (useSprite) {
                    sprite = rom[offset++];
                }
            }
        }
        public void Assemble(ref int offset) {
            // Subtracting 0x7E0000 keeps only the low byte, so addresses outside 0x7E0000 to
            // 0x7E00FF do not read back as written.
            rom[offset++] = (byte)(memoryAddress - 0x7E0000);
            rom[offset] = memoryMax;
            rom[offset++] |= (byte)(memoryMin << 4);
            rom[offset++] = npcPack;

            if (monster) {
                // Bits 4 and 6 of this byte keep whatever the ROM already held; only the monster
                // nibble and the two flag bits below are rewritten.
                rom[offset] |= 0x0F;
            } else if ((rom[offset] & 0x0F) == 0x0F) {
                // A record that was a monster loses the bits that mark it, so it reads back as an NPC.
                rom[offset] &= 0xF0;
            }

            // Bits 5 and 7 match the 0x20 and 0x80 masks that Disassemble tests.
            Bits.SetBit(rom, offset, 5, useSprite);
            Bits.SetBit(rom, offset++, 7, eventsOn);
            Bits.SetShort(rom, offset, script);
            offset += 2;

            int i;
            if (monster) {
                rom[offset++] = level;
                for (i = 0; i < 3; i++) {
                    // The first inactive slot ends the list with a 0xFF, so active slots must run
                    // unbroken from slot 0, matching how reading stops.
                    if (!active[i]) {
                        rom[offset++] = 0xFF;
                        return;
                    }

                    // X and Y must stay below 64, and F and Palette below 4, for the slot bytes to
                    // read back as written.
                    rom[offset] = (byte)(f[i] << 6);
                    rom[offset++] |= x[i];
                    rom[offset] = y[i];
                    rom[offset++] |= (byte)(palette[i] << 6);
                }
            } else {
                rom[offset] = (byte)(f[0] << 6);
                rom[offset++] |= x[0];
                rom[offset] = y[0];
                rom[offset++] |= (byte)(palette[0] << 6);

                if (useSprite) {
                    rom[offset++] = sprite;
                }
            }
        }
        /// <summary>
        /// Resets the record to what an all-zero record reads as: a plain NPC at address 0x7E0000
        /// with every value 0 and only slot 0 active.
        /// </summary>
        public void Clear() {
            // Fresh arrays replace the old ones, so arrays handed out earlier through X, Y, F,
            // Palette or Active keep their old contents.
            memoryAddress = 0x7E0000;
            memoryMax = memoryMin = npcPack = level = sprite = 0;
            monster = useSprite = eventsOn = false;
            script = 0;
            x = new byte[3];
            y = new byte[3];
            f = new byte[3];
            palette = new byte[3];
            active = new bool[3];
            active[0] = true;
        }
        #endregion

    }
}
