/*
 * Lazily builds one 256 by 256 bitmap tiled with the _transparent resource and hands back that
 * same instance on every later read, so all callers share it.
 */
using System.Drawing;


namespace MAPJESTER {
    public static class Icons {


        private static Bitmap emptyBlock;
        public static Bitmap Emptyblock {
            get {
                if (emptyBlock == null) {
                    emptyBlock = new Bitmap(16 * 16, 16 * 16);
                    Graphics g = Graphics.FromImage(emptyBlock);
                    Bitmap tile = Properties.Resources._transparent;

                    // The tile is drawn every 8 pixels along both axes, which makes 32 by 32
                    // placements.
                    for (int y = 0; y < 256; y += 8) {
                        for (int x = 0; x < 256; x += 8) {
                            g.DrawImage(tile, x, y);
                        }
                    }
                    g.Dispose();
                }
                return emptyBlock;
            }
        }
    }
}
