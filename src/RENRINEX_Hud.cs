/*
 * Draws text, numbers and the race display in screen space. Text comes from a font texture laid
 * out as a 16 x 16 grid of character cells in ASCII order; each character is one pre-transformed
 * quad. The flash panels at the left and right screen edges are shared through static fields, so
 * gates, pickups, collisions and the track edges can set them from anywhere.
 */
using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class RENRINEX_Hud
    {
        public static ColorValue mFlashLeftColor = new ColorValue(0f, 0f, 0f);
        public static ColorValue mFlashRightColor = new ColorValue(0f, 0f, 0f);
        public static float mFlashLeftTime = 0f;
        public static float mFlashRightTime = 0f;

        private const string FONTTEXTURE = "font.png";
        /// <summary>
        /// Horizontal advance of one character as a part of its height.
        /// </summary>
        private const float CHARWIDTH = 0.7f;
        /// <summary>
        /// Width of an edge flash panel as a part of the screen width.
        /// </summary>
        private const float FLASHWIDTH = 0.04f;

        private RENRINEX_PlayerShip mPlayer;
        private RENRINEX_GameLevel mLevel;
        private int mWidth;
        private int mHeight;
        private Texture mFontTexture;
        private VertexBuffer mQuad;

        /// <summary>
        /// Player and level may be null; the hud then only draws text, numbers and flashes.
        /// </summary>
        public RENRINEX_Hud(RENRINEX_PlayerShip player, RENRINEX_GameLevel level)
        {
            mPlayer = player;
            mLevel = level;
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture(FONTTEXTURE);
            mQuad = new VertexBuffer(typeof(CustomVertex.TransformedColoredTextured), 4, Project.MyDevice,
                Usage.None, CustomVertex.TransformedColoredTextured.Format, Pool.Managed);
        }

        public void reset(int width, int height)
        {
            mWidth = width;
            mHeight = height;
            mFontTexture = RENRINEX_BaseLevel.mLevelTexHolder.getTexture(FONTTEXTURE);
        }

        public void update(float elapsedTime)
        {
            mFlashLeftTime = Math.Max(0f, mFlashLeftTime - elapsedTime);
            mFlashRightTime = Math.Max(0f, mFlashRightTime - elapsedTime);
        }

        /// <summary>
        /// x, y and height are parts of the screen size; the caller's blend state is used.
        /// </summary>
        public void renderText(float x, float y, float height, int argb, string text)
        {
            float h = height * mHeight;
            float w = h * CHARWIDTH;
            float left = x * mWidth;
            float top = y * mHeight;

            Project.MyDevice.SetTexture(0, mFontTexture);
            Project.MyDevice.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
            for (int i = 0; i < text.Length; i++)
            {
                int c = text[i] & 0xFF;
                float tu = (c % 16) / 16.0f;
                float tv = (c / 16) / 16.0f;
                drawQuad(left + i * w, top, w, h, argb, tu, tv, 1 / 16.0f);
            }
        }

        public void renderNumber(float x, float y, float height, int argb, int value, int digits)
        {
            renderText(x, y, height, argb, numberText(value, digits));
        }

        /// <summary>
        /// The value with leading zeros to the given number of digits, a minus sign first when
        /// negative: -5 with 3 digits gives "-005".
        /// </summary>
        public static string numberText(int value, int digits)
        {
            string text = Math.Abs((long)value).ToString().PadLeft(digits, '0');
            return value < 0 ? "-" + text : text;
        }

        public void render()
        {
            Project.MyDevice.RenderState.Lighting = false;
            Project.MyDevice.RenderState.ZBufferEnable = false;
            Project.MyDevice.RenderState.FogEnable = false;
            Project.MyDevice.RenderState.AlphaBlendEnable = true;
            Project.MyDevice.RenderState.SourceBlend = Blend.One;
            Project.MyDevice.RenderState.DestinationBlend = Blend.One;

            // The panels fade out over the last second of their time.
            Project.MyDevice.SetTexture(0, null);
            Project.MyDevice.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
            float w = FLASHWIDTH * mWidth;
            if (mFlashLeftTime > 0)
                drawQuad(0, 0, w, mHeight, flashColor(mFlashLeftColor, mFlashLeftTime), 0, 0, 1);
            if (mFlashRightTime > 0)
                drawQuad(mWidth - w, 0, w, mHeight, flashColor(mFlashRightColor, mFlashRightTime), 0, 0, 1);

            if (mPlayer != null && mLevel != null)
            {
                int labelColor = Color.FromArgb(128, 128, 128).ToArgb();
                int valueColor = Color.FromArgb(128, 128, 255).ToArgb();
                renderText(0.08f, 0.02f, 0.03f, labelColor, "time");
                renderNumber(0.08f, 0.05f, 0.04f, valueColor, (int)Math.Max(0f, mLevel.mRaceTime), 3);
                renderText(0.4f, 0.02f, 0.03f, labelColor, "score");
                renderNumber(0.4f, 0.05f, 0.04f, valueColor, RENRINEX_GameLevel.getScore(), 8);
                renderText(0.08f, 0.88f, 0.03f, labelColor, "speed");
                renderNumber(0.08f, 0.92f, 0.04f, valueColor, (int)(mPlayer.mSpeed * 100), 3);
                renderText(0.4f, 0.88f, 0.03f, labelColor, "fuel");
                renderNumber(0.4f, 0.92f, 0.04f, valueColor, (int)(mPlayer.mFuel * 100), 3);
                renderText(0.7f, 0.88f, 0.03f, labelColor, "heat");
                renderNumber(0.7f, 0.92f, 0.04f, valueColor, (int)(mPlayer.mLaserHeat / mPlayer.MAXHEAT * 100), 3);
            }

            Project.MyDevice.RenderState.AlphaBlendEnable = false;
            Project.MyDevice.RenderState.SourceBlend = Blend.One;
            Project.MyDevice.RenderState.DestinationBlend = Blend.Zero;
            Project.MyDevice.RenderState.ZBufferEnable = true;
            Project.MyDevice.RenderState.Lighting = true;
            Project.MyDevice.RenderState.FogEnable = true;
        }

        private static int flashColor(ColorValue col, float time)
        {
            float f = Math.Min(time, 1f);
            return Color.FromArgb((int)(255 * col.Red * f), (int)(255 * col.Green * f), (int)(255 * col.Blue * f)).ToArgb();
        }

        /// <summary>
        /// Draws one screen rectangle with texture cell (tu, tv) of the given size.
        /// </summary>
        private void drawQuad(float left, float top, float w, float h, int argb, float tu, float tv, float cell)
        {
            CustomVertex.TransformedColoredTextured[] verts = (CustomVertex.TransformedColoredTextured[])mQuad.Lock(0, 0);
            verts[0].Position = new Vector4(left, top, 0.5f, 1f);
            verts[0].Tu = tu; verts[0].Tv = tv;
            verts[1].Position = new Vector4(left + w, top, 0.5f, 1f);
            verts[1].Tu = tu + cell; verts[1].Tv = tv;
            verts[2].Position = new Vector4(left + w, top + h, 0.5f, 1f);
            verts[2].Tu = tu + cell; verts[2].Tv = tv + cell;
            verts[3].Position = new Vector4(left, top + h, 0.5f, 1f);
            verts[3].Tu = tu; verts[3].Tv = tv + cell;
            for (int i = 0; i < 4; i++)
                verts[i].Color = argb;
            mQuad.Unlock();
            Project.MyDevice.SetStreamSource(0, mQuad, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
        }
    }
}
