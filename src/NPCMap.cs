/*
 * Holds the ordered list of NPC records that starts at a ROM offset and ends at a 0xFF byte. It
 * loads the records on construction and writes them back with Assemble. A current record, chosen
 * through CurrentNPC, backs the pass-through properties an editor reads and writes. New, Remove
 * and Reverse change the list before Assemble lays the records out again from the same start
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MAPJESTER {
    [Serializable()]
    public class NPCMap {

        /// <summary>
        /// The order of this list is the order in which records are written.
        /// </summary>
        private List<NPC> npcs = new List<NPC>();

        private byte[] rom {
            get { return Model.ROM; }
            set { Model.ROM = value; }
        }
        public List<NPC> Npcs {
            get { return npcs; }
        }

        #region NPC Properties
        private int offset;
        public int Offset {
            get { return offset; }
            set { offset = value; }
        }
        private NPC npc;
        public NPC Npc {
            get { return npc; }
        }
        public int Count {
            get { return npcs.Count; }
        }
        private int currentNPC;
        public int CurrentNPC {
            get { return currentNPC; }
            set {
                // Indexes at or past Count are ignored, which leaves both the current index and
                // Npc unchanged.
                if (npcs.Count > value) {
                    npc = npcs[value];
                    currentNPC = value;
                }
            }
        }
        private int selectedNPC;
        public int SelectedNPC {
            get { return selectedNPC; }
            set { selectedNPC = value; }
        }
        /// <summary>
        /// These pass-through properties act on the current record, which is null until CurrentNPC
        /// has been set to a valid index.
        /// </summary>
        public int MemoryAddress {
            get { return npc.MemoryAddress; }
            set { npc.MemoryAddress = value; }
        }
        public byte MemoryMax {
            get { return npc.MemoryMax; }
            set { npc.MemoryMax = value; }
        }
        public byte MemoryMin {
            get { return npc.MemoryMin; }
            set { npc.MemoryMin = value; }
        }
        public byte NPCPack {
            get { return npc.NPCPack; }
            set { npc.NPCPack = value; }
        }
        public bool Monster {
            get { return npc.Monster; }
            set { npc.Monster = value; }
        }
        public bool UseSprite {
            get { return npc.UseSprite; }
            set { npc.UseSprite = value; }
        }
        public bool EventsOn {
            get { return npc.EventsOn; }
            set { npc.EventsOn = value; }
        }
        public ushort Script {
            get { return npc.Script; }
            set { npc.Script = value; }
        }
        public byte Level {
            get { return npc.Level; }
            set { npc.Level = value; }
        }
        public byte Sprite {
            get { return npc.Sprite; }
            set { npc.Sprite = value; }
        }
        public byte[] X {
            get { return npc.X; }
            set { npc.X = value; }
        }
        public byte[] Y {
            get { return npc.Y; }
            set { npc.Y = value; }
        }
        public byte[] F {
            get { return npc.F; }
            set { npc.F = value; }
        }
        public byte[] Palette {
            get { return npc.Palette; }
            set { npc.Palette = value; }
        }
        public bool[] Active {
            get { return npc.Active; }
            set { npc.Active = value; }
        }
        #endregion

        #region Constructor
        public NPCMap(int offset) {
            this.offset = offset;
            Disassemble(ref offset);
        }
        /// <summary>
        /// Unlike the by-value constructor, this one leaves the caller's offset just past the 0xFF
        /// that ends the list, so the next block can be read from there.
        /// </summary>
        public NPCMap(ref int offset) {
            this.offset = offset;
            Disassemble(ref offset);
        }
        #endregion

        private void Disassemble(ref int offset) {
            // Records are read in turn until a 0xFF stands where the next one would start, so an
            // empty list is that single byte.
            while (rom[offset] != 0xFF) {
                NPC npc = new NPC();
                npc.Disassemble(ref offset);
                npcs.Add(npc);
            }
            offset++;
        }
        public void Assemble() {
            // Records go back to back from the stored start, then the 0xFF that ends the list,
            // and a local copy keeps Offset unchanged.
            int offset = this.offset;
            foreach (NPC npc in npcs) {
                npc.Assemble(ref offset);
            }
            rom[offset] = 0xFF;
        }
        /// <summary>
        /// Npc still refers to the last chosen record until CurrentNPC is set again.
        /// </summary>
        public void Clear() {
            npcs.Clear();
            currentNPC = 0;
        }
        /// <summary>
        /// Point coordinates are cast to byte, which keeps only their low 8 bits. An index at or
        /// past Count appends the record, and the current index is not moved to it.
        /// </summary>
        public void New(int index, Point p) {
            NPC npc = new NPC();
            npc.Clear();
            npc.X[0] = (byte)p.X;
            npc.Y[0] = (byte)p.Y;

            if (index < npcs.Count) {
                npcs.Insert(index, npc);
            } else {
                npcs.Add(npc);
            }
        }
        /// <summary>
        /// Removes the current record by reference and goes back to record 0. If the list is now
        /// empty, the setter changes nothing and Npc still refers to the removed record.
        /// </summary>
        public void Remove() {
            if (currentNPC < npcs.Count) {
                npcs.Remove(npcs[currentNPC]);
                CurrentNPC = 0;
            }
        }
        /// <summary>
        /// Swaps the record at index with the one after it. Index plus one must be below Count, or
        /// List.Reverse throws.
        /// </summary>
        public void Reverse(int index) {
            npcs.Reverse(index, 2);
        }
    }
    }
