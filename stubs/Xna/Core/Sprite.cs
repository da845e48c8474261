// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics SpriteBatch and SpriteFont (text goes to the terminal screen).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The screen on the terminal. Text drawn with SpriteBatch lands on the current target: the
    /// back buffer's list of lines, or a render target's. Drawing a render target's texture puts
    /// that target's lines where it is drawn. Clearing a target empties its lines. At Present,
    /// when the back buffer's lines differ from the last block printed, they are printed as one
    /// block headed "--- frame N ---"; then the back buffer's lines start again.
    /// </summary>
    internal static class Screen
    {
        private static readonly object sLock = new object();
        private static readonly List<string> sFrameLines = new List<string>();
        private static List<string> sLastPrinted;
        private static bool sBackBufferTouched;

        private static List<string> LinesOf(GraphicsDevice device)
        {
            RenderTarget2D target = device == null ? null : device.CurrentTarget2D;
            return target == null ? sFrameLines : target.mLines;
        }

        internal static void TargetSet(RenderTarget2D target)
        {
            lock (sLock)
            {
                target.mLines.Clear();
            }
        }

        internal static void Cleared(GraphicsDevice device)
        {
            lock (sLock)
            {
                if (device.DrawingToBackBuffer)
                {
                    sFrameLines.Clear();
                    sBackBufferTouched = true;
                }
                else if (device.CurrentTarget2D != null)
                    device.CurrentTarget2D.mLines.Clear();
            }
        }

        // Puts a finished batch's text onto the device's current target.
        internal static void Add(GraphicsDevice device, List<object> items)
        {
            lock (sLock)
            {
                List<string> lines = LinesOf(device);
                foreach (object item in items)
                {
                    string text = item as string;
                    if (text != null)
                    {
                        lines.Add(text);
                        continue;
                    }
                    RenderTarget2D source = item as RenderTarget2D;
                    if (source != null && source.mLines != lines)
                        lines.AddRange(source.mLines);
                }
                if (device == null || device.DrawingToBackBuffer)
                    sBackBufferTouched = true;
            }
        }

        internal static void Present(long frame)
        {
            lock (sLock)
            {
                if (!sBackBufferTouched)
                    return;
                List<string> block = new List<string>();
                foreach (string text in sFrameLines)
                {
                    foreach (string line in text.Split('\n'))
                        block.Add(line.TrimEnd('\r'));
                }
                sFrameLines.Clear();
                sBackBufferTouched = false;
                if (sLastPrinted != null && SameLines(sLastPrinted, block))
                    return;
                sLastPrinted = block;
                StringBuilder sb = new StringBuilder();
                sb.Append("--- frame ").Append(frame).Append(" ---\n");
                foreach (string line in block)
                    sb.Append(line).Append('\n');
                Console.Out.Write(sb.ToString());
                Console.Out.Flush();
            }
        }

        private static bool SameLines(List<string> a, List<string> b)
        {
            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Sprites draw nothing; strings drawn are collected in drawing order and handed to the
    /// screen at End (see Screen).
    /// </summary>
    public class SpriteBatch : GraphicsResource
    {
        private readonly List<object> mItems = new List<object>();
        private bool mInBatch;

        public SpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
        }

        public void Begin()
        {
            Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
        }

        public void Begin(SpriteBlendMode blendMode)
        {
            Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity);
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            Begin(blendMode, sortMode, stateMode, Matrix.Identity);
        }

        /// <summary>
        /// This stub ignores the blend, sort and state modes and the matrix, so text keeps call
        /// order. In XNA, BackToFront and FrontToBack reorder sprites by layer depth.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            if (mInBatch)
                throw new InvalidOperationException("End must be called before Begin can be called again.");
            mInBatch = true;
            mItems.Clear();
        }

        public void End()
        {
            if (!mInBatch)
                throw new InvalidOperationException("Begin must be called before End can be called.");
            mInBatch = false;
            Screen.Add(GraphicsDevice, mItems);
            mItems.Clear();
        }

        private void CheckBatch()
        {
            if (!mInBatch)
                throw new InvalidOperationException("Begin must be called before drawing.");
        }

        private void AddTexture(Texture2D texture)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            CheckBatch();
            if (texture.mSourceTarget != null)
                mItems.Add(texture.mSourceTarget);
        }

        private void AddText(SpriteFont spriteFont, string text)
        {
            if (spriteFont == null)
                throw new ArgumentNullException("spriteFont");
            if (text == null)
                throw new ArgumentNullException("text");
            CheckBatch();
            // This stub keeps characters that are not in Characters. XNA throws ArgumentException
            // for them unless DefaultCharacter is set.
            mItems.Add(text);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            AddTexture(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            AddTexture(texture);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            AddText(spriteFont, text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            AddText(spriteFont, text);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            AddText(spriteFont, text);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color)
        {
            AddText(spriteFont, text == null ? null : text.ToString());
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            AddText(spriteFont, text == null ? null : text.ToString());
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            AddText(spriteFont, text == null ? null : text.ToString());
        }
    }

    /// <summary>
    /// A font of fixed character cells: every character is CellWidth wide, lines are
    /// LineSpacing apart. Its characters are the printable ASCII ones (32 to 126).
    /// </summary>
    public sealed class SpriteFont
    {
        private readonly ReadOnlyCollection<char> mCharacters;

        internal SpriteFont(int cellWidth, int lineSpacing)
        {
            CellWidth = cellWidth;
            LineSpacing = lineSpacing;
            List<char> chars = new List<char>();
            for (char c = ' '; c <= '~'; c++)
                chars.Add(c);
            mCharacters = new ReadOnlyCollection<char>(chars);
        }

        internal int CellWidth { get; private set; }
        public ReadOnlyCollection<char> Characters { get { return mCharacters; } }
        public char? DefaultCharacter { get; set; }
        public int LineSpacing { get; set; }
        public float Spacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            int longest = 0;
            int lines = 1;
            int current = 0;
            // This stub counts any character as one cell, including those not in Characters. XNA
            // throws ArgumentException for such a character when DefaultCharacter is null.
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                if (c == '\n')
                {
                    lines++;
                    current = 0;
                    continue;
                }
                current++;
                if (current > longest)
                    longest = current;
            }
            float width = longest * CellWidth + (longest > 1 ? (longest - 1) * Spacing : 0f);
            return new Vector2(width, lines * LineSpacing);
        }

        public Vector2 MeasureString(StringBuilder text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            return MeasureString(text.ToString());
        }
    }
}
