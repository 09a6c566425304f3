using System;
using System.Text;

namespace VELRARIO
{
    /// <summary>
    /// The 450 x 110 pixel screen. It holds one frame, which is cleared to black when a frame
    /// starts and drawn to the terminal when it ends: one character cell per pixel from the
    /// top-left corner, in 24-bit ANSI background color.
    /// </summary>
    static class Framebuffer
    {
        public const int Width = 450;
        public const int Height = 110;

        private static Color32[,] Pixels = new Color32[Width, Height];
        private static StringBuilder Output = new StringBuilder();

        public static void SetPixel(int x, int y, Color32 color)
        {
            Pixels[x, y] = color;
        }

        public static void Clear()
        {
            Array.Clear(Pixels);
        }

        /// <summary>
        /// Writes the frame in one piece, with the cursor hidden. Each row starts with its color
        /// escape, and a new one follows only where the color changes along the row.
        /// </summary>
        public static void Draw()
        {
            Output.Clear();
            Output.Append("\x1b[?25l\x1b[H");
            for (int y = 0; y < Height; y++)
            {
                if (y > 0) Output.Append('\n');
                Color32 last = Pixels[0, y];
                AppendColor(last);
                for (int x = 0; x < Width; x++)
                {
                    Color32 color = Pixels[x, y];
                    if (color.r != last.r || color.g != last.g || color.b != last.b)
                    {
                        AppendColor(color);
                        last = color;
                    }
                    Output.Append(' ');
                }
            }
            Console.Out.Write(Output.ToString());
        }

        private static void AppendColor(Color32 color)
        {
            Output.Append("\x1b[48;2;").Append(color.r).Append(';').Append(color.g).Append(';').Append(color.b).Append('m');
        }

        /// <summary>
        /// Resets the colors, shows the cursor and moves to the line below the picture.
        /// </summary>
        public static void Restore()
        {
            Console.Out.Write("\x1b[0m\x1b[?25h\n");
        }
    }
}
